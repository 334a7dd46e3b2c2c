/*
 * Navigates between named State objects with back-history, and holds a key-value store that states
 * can share. States are registered under unique keys. SetState activates one, pushes it on the
 * history list and calls its Initialize. OnDraw forwards to the active state. SetToPreviousState
 * pops the current entry and reactivates the one below it.
 */
using System.Collections.Generic;
using AlreNor.Tools.Extensions;
using UnityEngine;

namespace AlreNor.Services.DevTools.StateMachine
{
    public class StateManager
    {
        private State _activeState;

        private readonly Dictionary<string, State> _states;
        private readonly List<State> _statesStack;
        private readonly Dictionary<string, object> _sharedData;

        public StateManager()
        {
            _states = new Dictionary<string, State>();
            _statesStack = new List<State>();
            _sharedData = new Dictionary<string, object>();
        }

        /// <summary>
        /// Going back needs the current state plus at least one earlier entry.
        /// </summary>
        public bool CanGoBack => _statesStack.Count > 1;

        public bool IsInitialized => _activeState != null;

        public void OnDraw()
        {
            if (_activeState == null)
                return;

            _activeState.OnDraw();
        }

        public void RegisterState(string key, State newState)
        {
            // Registering the same key twice throws, because Dictionary.Add rejects duplicates.
            _states.Add(key, newState);
        }

        public bool SetState(string stateKey, bool clearStack = false)
        {
            if (!_states.ContainsKey(stateKey))
            {
                throw new System.Exception("State " + stateKey + " not found");
            }

            return SetState(_states[stateKey], clearStack);
        }

        public bool SetState(State newState, bool clearStack = false)
        {
            // Re-setting the active state does nothing: it does not push, clear the stack or call
            // Initialize, even with clearStack set.
            if (_activeState == newState)
                return false;

            _activeState = newState;

            // With clearStack set, the new state becomes the only entry in the history.
            if (clearStack)
                _statesStack.Clear();
            
            _statesStack.Add(newState);
            
            newState.Initialize();

            return true;
        }

        public bool SetToPreviousState()
        {
            if (!CanGoBack)
                return false;

            // Both the current and the previous entry are removed, because SetState pushes the
            // previous one again. For example, [A,B,C] becomes [A] and then [A,B]. The previous
            // state's Initialize runs again.
            State previousState = _statesStack[_statesStack.Count - 2];
            _statesStack.RemoveAt(_statesStack.Count - 1);
            _statesStack.RemoveAt(_statesStack.Count - 1);
            SetState(previousState);

            return true;
        }

        public bool IsState(string state)
        {
            // An unregistered key throws KeyNotFoundException from the dictionary indexer.
            return _activeState == _states[state];
        }

        public void StoreData(string key, object data)
        {
            _sharedData[key] = data;
        }

        public void RemoveData(string key)
        {
            _sharedData.Remove(key);
        }

        public object GetData(string key)
        {
            // A missing key returns null, the same as a key stored with a null value.
            return _sharedData.ContainsKey(key) ? _sharedData[key] : null;
        }

        public string[] GetDataKeys()
        {
            List<string> result = new List<string>();
            string debugStr = "DataKeys : ";
            foreach (string dataKey in _sharedData.Keys)
            {
                debugStr += " " + dataKey;
                result.Add(dataKey);
            }
            Debug.Log(debugStr);
            return result.ToArray();
        }
    }
}
