/*
 * Runs a pool of ships that travel Bezier paths. Awake hides every ship and fills the free ship
 * and path lists. Each Update returns ships within 0.1 of their path's end to those lists. When a
 * random countdown runs out, it pairs a random free ship with a random free path and starts it at
 * distance zero.
 */
using UnityEngine;
using System.Collections.Generic;

using ProceduralToolkit;
using THUtils;
using WhiteCat.Paths;
using AdvancedInspector;


public class EnviShipsManager : MonoBehaviour
{
    [SerializeField]
    private BezierPath[] _paths;
    [SerializeField]
    private MoveAlongPath[] _ships;


    //internal variables
    private List<MoveAlongPath> _availableShips = new List<MoveAlongPath>();
    /// <summary>
    /// Each entry keeps the path a ship borrowed, so both can be returned to the free lists
    /// together when it arrives.
    /// </summary>
    private List<Tuple<MoveAlongPath, BezierPath>> _activeShips = new List<Tuple<MoveAlongPath, BezierPath>>();
    private List<BezierPath> _availablePaths = new List<BezierPath>();
    private float _nextShipStart;

    [RangeValue(0f, 100f)]
    [SerializeField]
    private RangeFloat _startTimeRange = new RangeFloat(5f, 15f);


    private void Awake()
    {
        _nextShipStart = _startTimeRange.RandomBetween();

        foreach (var ship in _ships)
        {
            ship.gameObject.SetActive(false);
        }

        _availableShips.AddRange(_ships);
        _availablePaths.AddRange(_paths);
    }


    private void Update()
    {
        for (int i = 0; i < _activeShips.Count; i++)
        {
            var tuple = _activeShips[i];
            var shipScript = tuple.Item1;
            var pathItem = tuple.Item2;

            float difference = Mathf.Abs(shipScript.distance - shipScript.path.length);

            if (difference < 0.1f)
            {
                _activeShips.Remove(tuple);
                _availableShips.Add(shipScript);
                _availablePaths.Add(pathItem);
                // Step back so the entry shifted into slot i by Remove is not skipped.
                i--;

                shipScript.gameObject.SetActive(false);
                
                shipScript.path = null;

                shipScript.RemoveMovingObject(shipScript);
            }
        }

        _nextShipStart -= Time.deltaTime;

        if (_nextShipStart <= 0f)
        {
            // The countdown restarts even when nothing is free, so that launch is skipped until
            // the next expiry.
            _nextShipStart = _startTimeRange.RandomBetween();

            if (_availablePaths.Count == 0 || _availableShips.Count == 0)
                return;

            var path = _availablePaths.PopRandom();
            var ship = _availableShips.PopRandom();

            ship.path = path;

            var rotationList = path.GetComponent<RotationKeyframeList>();

            ship.AddMovingObject(rotationList, ship.transform);

            _activeShips.Add(new Tuple<MoveAlongPath, BezierPath>(ship, path));

            ship.distance = 0f;
            ship.gameObject.SetActive(true);
        }
    }
}
