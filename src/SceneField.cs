using System;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.SceneManagement;
#endif

/// <summary>Represents an editor Scene.</summary>
/// <remarks>On its own this class does nothing. Use it as a field inside another class to have that class represent a scene.</remarks>
[Serializable]
public class SceneField : ISerializationCallbackReceiver
{
	public static implicit operator string(SceneField sceneField)
	{
		return sceneField.sceneName;
	}

	[SerializeField]
	[HideInInspector]
	private string sceneName = string.Empty;

	public void OnBeforeSerialize() { }
	public void OnAfterDeserialize() { }
}
