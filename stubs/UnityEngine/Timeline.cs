// Stand-in for the Unity engine (UnityEngine.Playables, UnityEngine.Timeline): a small playable graph and tracks of clips, built and evaluated by hand (no director plays them). Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
	public struct FrameData
	{
	}

	// Gives scene objects to assets, which cannot hold them (ExposedReference.Resolve).
	public interface IExposedPropertyTable
	{
		Object GetReferenceValue(string id, out bool idValid);
	}

	[Serializable]
	public struct ExposedReference<T> where T : Object
	{
		/// <summary>
		/// Ids are plain strings in this stub, and the table is asked by that string; Unity keys
		/// exposed references with PropertyName.
		/// </summary>
		public string exposedName;
		public Object defaultValue;

		public T Resolve(IExposedPropertyTable resolver)
		{
			if (resolver != null && exposedName != null)
			{
				Object value = resolver.GetReferenceValue(exposedName, out bool valid);
				if (valid)
					return value as T;
			}
			return defaultValue as T;
		}
	}

	public class PlayableBehaviour
	{
		public virtual void OnGraphStart(Playable playable)
		{
		}

		public virtual void ProcessFrame(Playable playable, FrameData info, object playerData)
		{
		}

		internal PlayableBehaviour CloneBehaviour()
		{
			return (PlayableBehaviour)MemberwiseClone();
		}
	}

	sealed class PlayableNode
	{
		internal GraphData graph;
		internal PlayableBehaviour behaviour;
		internal readonly List<PlayableNode> inputs = new List<PlayableNode>();
		internal bool hasOutput;
		internal double time;
	}

	sealed class GraphData
	{
		internal readonly List<PlayableNode> nodes = new List<PlayableNode>();
		internal IExposedPropertyTable resolver;
	}

	public struct Playable
	{
		internal readonly PlayableNode node;

		internal Playable(PlayableNode node)
		{
			this.node = node;
		}

		public static Playable Null { get { return new Playable(null); } }

		public static Playable Create(PlayableGraph graph, int inputCount = 0)
		{
			return new Playable(graph.NewNode(null, inputCount));
		}

		public bool IsNull() { return node == null; }
		public PlayableGraph GetGraph() { return new PlayableGraph(node.graph); }
		public int GetInputCount() { return node.inputs.Count; }
		public Playable GetInput(int inputPort) { return new Playable(node.inputs[inputPort]); }
		public double GetTime() { return node.time; }
		public void SetTime(double value) { node.time = value; }
	}

	public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
	{
		readonly PlayableNode _node;

		ScriptPlayable(PlayableNode node)
		{
			_node = node;
		}

		public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
		{
			return new ScriptPlayable<T>(graph.NewNode(new T(), inputCount));
		}

		// The behaviour is a copy of the template.
		public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
		{
			T behaviour = template == null ? new T() : (T)template.CloneBehaviour();
			return new ScriptPlayable<T>(graph.NewNode(behaviour, inputCount));
		}

		public T GetBehaviour()
		{
			return _node.behaviour as T;
		}

		public static implicit operator Playable(ScriptPlayable<T> playable)
		{
			return new Playable(playable._node);
		}

		public static explicit operator ScriptPlayable<T>(Playable playable)
		{
			if (playable.node != null && !(playable.node.behaviour is T))
				throw new InvalidCastException("The playable's behaviour is not a " + typeof(T).Name + ".");
			return new ScriptPlayable<T>(playable.node);
		}
	}

	public struct PlayableGraph
	{
		readonly GraphData _data;

		internal PlayableGraph(GraphData data)
		{
			_data = data;
		}

		public static PlayableGraph Create()
		{
			return new PlayableGraph(new GraphData());
		}

		internal PlayableNode NewNode(PlayableBehaviour behaviour, int inputCount)
		{
			PlayableNode node = new PlayableNode { graph = _data, behaviour = behaviour };
			for (int i = 0; i < inputCount; i++)
				node.inputs.Add(null);
			_data.nodes.Add(node);
			return node;
		}

		public IExposedPropertyTable GetResolver() { return _data.resolver; }
		public void SetResolver(IExposedPropertyTable resolver) { _data.resolver = resolver; }

		// A root is a playable that is nobody's input.
		public Playable GetRootPlayable(int index)
		{
			List<PlayableNode> roots = _data.nodes.FindAll(n => !n.hasOutput);
			return new Playable(roots[index]);
		}

		public bool Connect(Playable source, int sourceOutputPort, Playable destination, int destinationInputPort)
		{
			// sourceOutputPort is ignored and never checked, unlike Unity, where it must be a
			// valid output port of the source; here one source may feed any number of inputs, and
			// an input already in use is overwritten without failing.
			if (source.node == null || destination.node == null || destinationInputPort >= destination.node.inputs.Count)
				return false;
			destination.node.inputs[destinationInputPort] = source.node;
			source.node.hasOutput = true;
			return true;
		}

		// Sends OnGraphStart to every behaviour of the graph.
		public void Play()
		{
			// Play only sends OnGraphStart: nothing evaluates the graph afterwards, so
			// ProcessFrame runs only when called by hand, whereas a graph played in Unity
			// processes its connected playables every frame.
			foreach (PlayableNode node in _data.nodes.ToArray())
				node.behaviour?.OnGraphStart(new Playable(node));
		}
	}

	public abstract class PlayableAsset : ScriptableObject
	{
		public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
	}
}

namespace UnityEngine.Timeline
{
	using UnityEngine.Playables;

	[Flags]
	public enum ClipCaps
	{
		None = 0
	}

	public interface ITimelineClipAsset
	{
		ClipCaps clipCaps { get; }
	}

	public class TimelineClip
	{
		public double start { get; set; }
		public string displayName { get; set; }
		public Object asset { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TrackColorAttribute : Attribute
	{
		public TrackColorAttribute(float r, float g, float b)
		{
			color = new Color(r, g, b);
		}

		public Color color { get; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class TrackClipTypeAttribute : Attribute
	{
		public TrackClipTypeAttribute(Type clipClass)
		{
			inspectedType = clipClass;
		}

		public Type inspectedType { get; }
	}

	public abstract class TrackAsset : PlayableAsset
	{
		List<TimelineClip> _clips = new List<TimelineClip>();

		public IEnumerable<TimelineClip> GetClips()
		{
			return _clips;
		}

		// The editor's call: a new clip on the track, with a new asset of that type.
		public TimelineClip CreateClip<T>() where T : PlayableAsset
		{
			TimelineClip clip = new TimelineClip { asset = ScriptableObject.CreateInstance(typeof(T)) };
			_clips.Add(clip);
			return clip;
		}

		public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
		{
			return Playable.Create(graph, inputCount);
		}

		// The mixer, with each clip's playable connected to its input in clip order.
		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			Playable mixer = CreateTrackMixer(graph, owner, _clips.Count);
			for (int i = 0; i < _clips.Count; i++)
			{
				// Clip start is not applied: each clip's playable is connected with no timing or
				// weight, unlike Unity's timeline, where a clip plays only within its own range on
				// the track.
				if (_clips[i].asset is PlayableAsset asset)
					graph.Connect(asset.CreatePlayable(graph, owner), 0, mixer, i);
			}
			return mixer;
		}
	}
}
