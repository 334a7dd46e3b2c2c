// Stand-in for the Unity engine (UnityEngine): 2D physics as plain data holders (bodies, colliders, joints, collisions); nothing is simulated. Not the real engine.
namespace UnityEngine
{
	public enum RigidbodyType2D
	{
		Dynamic = 0,
		Kinematic = 1,
		Static = 2
	}

	public enum ForceMode2D
	{
		Force = 0,
		Impulse = 1
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }
		public RigidbodyType2D bodyType { get; set; }
		public float mass { get; set; } = 1f;

		// An impulse changes the velocity at once (velocity += force / mass). A continuous force needs
		// the simulation, which does not run here, so it changes nothing.
		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			if (mode == ForceMode2D.Impulse && bodyType == RigidbodyType2D.Dynamic && mass > 0f)
				velocity += force / mass;
		}
	}

	public class PhysicsMaterial2D : Object
	{
		public float bounciness { get; set; }
		public float friction { get; set; } = 0.4f;
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		public PhysicsMaterial2D sharedMaterial { get; set; }
	}

	public class BoxCollider2D : Collider2D
	{
	}

	public class CircleCollider2D : Collider2D
	{
	}

	public class CapsuleCollider2D : Collider2D
	{
	}

	// 3D collider: only its type and gameObject are used.
	public class Collider : Component
	{
	}

	public class Joint2D : Behaviour
	{
		public Rigidbody2D connectedBody { get; set; }
	}

	public class SpringJoint2D : Joint2D
	{
		public Vector2 anchor { get; set; }
		public bool autoConfigureDistance { get; set; } = true;
		public float distance { get; set; }
	}

	public struct ContactPoint2D
	{
		public Vector2 point { get; set; }
		public Vector2 normal { get; set; }
	}

	// Made by a test and sent with SendMessage("OnCollisionEnter2D", collision): collider is the other object's.
	public class Collision2D
	{
		public Collider2D collider { get; set; }
		public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];

		public GameObject gameObject { get { return collider?.gameObject; } }
		public Transform transform { get { return collider?.transform; } }
	}
}
