// Engine stand-in: rigidbodies, colliders, collisions and joints as plain data (replaces the game engine's API; no rendering or simulation).
using System;

namespace UnityEngine
{
	public enum ForceMode
	{
		Acceleration
	}

	/// <summary>Data only: the last force is recorded, never applied.</summary>
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool useGravity = true;

		/// <summary>Record: the last force given to AddForce.</summary>
		public Vector3 lastForce;

		public void AddForce( Vector3 force, ForceMode mode )
		{
			lastForce = force;
		}
	}

	/// <summary>Data only; the driver's Trigger/Collide calls stand for the physics.</summary>
	public class Collider : Component
	{
		public bool isTrigger;

		// A collider for an object that has none, so a trigger still describes it.
		internal static Collider Bare( GameObject go )
		{
			return new Collider { owner = go, awoken = true };
		}
	}

	/// <summary>What OnCollisionEnter/Stay/Exit receive: the other object and the relative velocity.</summary>
	public class Collision
	{
		private readonly GameObject other;
		private readonly Vector3 relative;

		internal Collision( GameObject other, Vector3 relativeVelocity )
		{
			this.other = other;
			relative = relativeVelocity;
		}

		public GameObject gameObject { get { return other; } }
		public Rigidbody rigidbody { get { return other.GetComponent<Rigidbody>(); } }
		public Collider collider { get { return other.GetComponent<Collider>() ?? Collider.Bare( other ); } }

		/// <summary>Its magnitude is the speed given to EngineDriver.Collide (zero for Stay and Exit).</summary>
		public Vector3 relativeVelocity { get { return relative; } }

		/// <summary>Here the same as relativeVelocity.</summary>
		public Vector3 impactForceSum { get { return relative; } }
	}

	public struct RaycastHit
	{
		public Vector3 point;
	}

	public static class Physics
	{
		/// <summary>Hits nothing: there is no physics scene.</summary>
		public static bool Linecast( Vector3 start, Vector3 end, out RaycastHit hitInfo )
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public struct JointSpring
	{
		public float spring;
		public float damper;
		public float targetPosition;
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody;
		public float breakForce = float.PositiveInfinity;
	}

	public class HingeJoint : Joint
	{
		public JointSpring spring;
		public bool useSpring;
	}

	public class SpringJoint : Joint
	{
		public float spring = 10f;
		public float minDistance;
		public float maxDistance;
	}

	public class ConfigurableJoint : Joint
	{
		public Vector3 targetPosition;
	}
}
