// Stand-in for the Unity engine (UnityEngine): Animator as a holder of its parameters; no animation plays. Not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	// Parameters are kept by name; a trigger reads as a true bool (no state machine consumes it).
	public class Animator : Behaviour
	{
		NamedValues _parameters = new NamedValues();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public void SetInteger(string name, int value) { _parameters.Set(name, value); }
		public void SetBool(string name, bool value) { _parameters.Set(name, value); }
		public void SetTrigger(string name) { _parameters.Set(name, true); }

		public bool GetBool(string name) { return _parameters.Get(name) is bool b && b; }
	}

	// Values by name, kept in a list so that Instantiate gives each copy its own (it copies lists, not dictionaries).
	sealed class NamedValues
	{
		List<KeyValuePair<string, object>> _values = new List<KeyValuePair<string, object>>();

		internal void Set(string name, object value)
		{
			int index = _values.FindIndex(p => p.Key == name);
			if (index >= 0)
				_values[index] = new KeyValuePair<string, object>(name, value);
			else
				_values.Add(new KeyValuePair<string, object>(name, value));
		}

		internal object Get(string name)
		{
			int index = _values.FindIndex(p => p.Key == name);
			return index >= 0 ? _values[index].Value : null;
		}
	}
}
