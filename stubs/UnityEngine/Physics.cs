// Engine stand-in: rigidbodies, colliders, collisions and joints as plain data (replaces the game engine's API; no rendering or simulation).
using System;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force,
		Acceleration,
		Impulse,
		VelocityChange
	}

	/// <summary>Data only: forces are recorded (last one and running sum), never applied.</summary>
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public bool isKinematic;
		public bool useGravity = true;

		/// <summary>Record: the last force given to AddForce/AddRelativeForce (relative ones in world axes) and its mode.</summary>
		public Vector3 lastForce;
		public ForceMode lastForceMode;
		/// <summary>Record: the sum of every force given so far.</summary>
		public Vector3 totalForce;
		public Vector3 lastTorque;

		public void AddForce( Vector3 force )
		{
			AddForce( force, ForceMode.Force );
		}

		public void AddForce( Vector3 force, ForceMode mode )
		{
			lastForce = force;
			lastForceMode = mode;
			totalForce += force;
		}

		public void AddTorque( Vector3 torque )
		{
			lastTorque = torque;
		}
	}

	/// <summary>Data only; the driver's Trigger/Collide calls stand for the physics.</summary>
	public class Collider : Component
	{
		public bool enabled = true;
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
		public Transform transform { get { return other.transform; } }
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
		public Vector3 normal;
		public float distance;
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

	public struct JointMotor
	{
		public float targetVelocity;
		public float force;
		public bool freeSpin;
	}

	public struct JointLimits
	{
		public float min;
		public float max;
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody;
		public float breakForce = float.PositiveInfinity;
		public float breakTorque = float.PositiveInfinity;
	}

	public class HingeJoint : Joint
	{
		public JointSpring spring;
		public JointMotor motor;
		public JointLimits limits;
		public bool useSpring;
		public bool useMotor;
		public bool useLimits;
	}

	public class SpringJoint : Joint
	{
		public float spring = 10f;
		public float damper = 0.2f;
		public float minDistance;
		public float maxDistance;
	}

	public class ConfigurableJoint : Joint
	{
		public Vector3 targetPosition;
	}
}
