using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

namespace THUtils
{
    public class ProbabilityItem<T>
    {
        public readonly T Item;

        public float Probability { get; set; }

        public ProbabilityItem(float probability, T item)
        {
            Probability = probability;
            Item = item;
        }
    }

    /// <summary>
    /// Shuffle bag: holds copies of each item, hands them out in random order and refills when
    /// empty. Without allowRepeat it avoids handing out the same item twice in a row.
    /// </summary>
    public class RandomBucket<T>
    {
        private readonly int _copies;
        private readonly bool _allowRepeat;
        private readonly List<T> _items;
        private readonly List<T> _bag = new List<T>();
        private T _last;

        public RandomBucket(int copies, bool allowRepeat, IEnumerable<T> items)
        {
            _copies = copies;
            _allowRepeat = allowRepeat;
            _items = items.ToList();
        }

        public T Next
        {
            get
            {
                if (_bag.Count == 0)
                {
                    for (var i = 0; i < _copies; i++) _bag.AddRange(_items);
                }
                var index = Random.Range(0, _bag.Count);
                for (var n = 0; !_allowRepeat && n < _bag.Count && Equals(_bag[index], _last); n++)
                {
                    index = (index + 1) % _bag.Count;
                }
                _last = _bag[index];
                _bag.RemoveAt(index);
                return _last;
            }
        }
    }
}
