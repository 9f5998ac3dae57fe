using System;
using System.Collections.Concurrent;

namespace THUtils.Scripts
{
    /// <summary>
    /// Runs on the main thread, in its next Update, the actions other threads post.
    /// </summary>
    public class OnNextUpdateRuntime : Singleton<OnNextUpdateRuntime>
    {
        private readonly ConcurrentQueue<Action> _actions = new ConcurrentQueue<Action>();

        public void Do(Action action)
        {
            _actions.Enqueue(action);
        }

        private void Update()
        {
            Action action;
            while (_actions.TryDequeue(out action))
            {
                action();
            }
        }
    }

    /// <summary>
    /// Gives plain objects an Update each frame, and tells them when the game ends (quit, or this
    /// object destroyed with its scene).
    /// </summary>
    public class UnityUpdateHelper : SingletonAutoInstance<UnityUpdateHelper>
    {
        public event Action OnUpdate;
        public event Action OnGameEnd;

        private void Update()
        {
            OnUpdate?.Invoke();
        }

        private void OnApplicationQuit()
        {
            EndGame();
        }

        private void OnDestroy()
        {
            EndGame();
        }

        private void EndGame()
        {
            var handler = OnGameEnd;
            OnGameEnd = null;
            handler?.Invoke();
        }
    }
}

namespace THUtils.Commands
{
    // Imported by EnemySpawn; nothing in it is used there.
    internal static class Commands
    {
    }
}

namespace THFramework
{
    // Imported by StandardWeapon and ElectroWeapon; nothing in it is used there.
    internal static class Framework
    {
    }
}
