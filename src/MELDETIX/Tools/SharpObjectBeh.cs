/*
 * Makes a collider act as a blade that lodges in soft physical objects. Each FixedUpdate, and each
 * collision enter, it polls overlaps on SharpCollider. For each new soft target it adds a
 * FrictionJoint2D on the target tied to this body, stops the target colliding with the blade and
 * handles, and sends stab, shot and optional slice messages. softConnections maps each target to
 * its joint and collider. Every pass marks all entries, unmarks those still overlapping, then
 * removes the rest, restores collisions and sends "DislodgedBladeSharp". Lodged victims are saved
 * as Guids and re-lodged after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extensions.Effects;
using Messages;
using UnityEngine;
using UnityEngine.Events;

namespace MELDETIX.Tools
{
	public class SharpObjectBeh : OBJGripBehaviour, IOnBeforeSerialise, IOnAfterDeserialise
	{
		public float SliceChance
		{
			get
			{
				return this.m_SliceChance;
			}
			set
			{
				// Values outside 0–1 are clamped, so 1.5 becomes 1 and -0.2 becomes 0.
				this.m_SliceChance = Mathf.Clamp(value, 0f, 1f);
			}
		}

		[SkipSerialisation]
		public bool Activated
		{
			get
			{
				// With canSwitchModes true the result is just m_Activated. With it false the
				// result is true unless both m_Activated and canOnlyDisable are false.
				if (!this.m_Activated && !this.canSwitchModes && !this.canOnlyDisable)
				{
					return false;
				}
				if (!this.canSwitchModes)
				{
					return true;
				}
				return this.m_Activated;
			}
			set
			{
				this.m_Activated = value;
				// The setter stores the flag and then pushes the mode to StabSimulator right away.
				this.SwitchModes();
			}
		}

		protected virtual void FixedUpdate()
		{
			bool shouldSaw = true;
			// shouldSaw is always true here, so every pass lodges new targets and sets connection
			// strength 10.
			this.ProcessSoftConnections(true, shouldSaw ? 10f : this.ConnectionStrength);
		}

		private void Start()
		{
			if (this.PhysicalBehaviour != null)
			{
				// Collider grid points are baked before the first mode switch. Later code uses
				// PhysicalBehaviour, so without it the component only warns here.
				this.PhysicalBehaviour.BakeColliderGridPoints();
				this.SwitchModes();
				return;
			}
			Debug.LogWarning("No Phys found");
		}

		private void SwitchModes()
		{
			// The mode reaches StabSimulator only when switching is allowed, canOnlyDisable is
			// false and a StabSimulator exists. UsingFakeSharp is then the inverse of Activated.
			if (!this.canSwitchModes)
			{
				return;
			}
			if (this.canOnlyDisable)
			{
				return;
			}
			StabSimulator stabSimulator;
			if (!base.gameObject.TryGetComponent<StabSimulator>(out stabSimulator))
			{
				return;
			}
			this.PhysicalBehaviour.BakeColliderGridPoints();
			if (this.Activated)
			{
				stabSimulator.UsingFakeSharp = false;
				return;
			}
			stabSimulator.UsingFakeSharp = true;
		}

		private void OnCollisionEnter2D(Collision2D collision)
		{
			// Runs an extra pass at first contact instead of waiting for the next physics step.
			this.FixedUpdate();
		}

		private void ProcessSoftConnections(bool shouldSaw = true, float connectionStrength = 2f)
		{
			// The buffer holds 16 colliders, so at most 16 overlaps are handled per pass and any
			// beyond that are skipped until a later pass.
			this.bufferLength = this.SharpCollider.OverlapCollider(new ContactFilter2D
			{
				layerMask = this.LayerMask,
				useLayerMask = true
			}, this.buffer);
			Collider2D[] gripColliders = new Collider2D[0];
			if (this.isGripped && this.NotCollideWithGrip)
			{
				// Colliders of every person holding the blade are gathered so the blade never
				// lodges in its own wielder.
				gripColliders = this.gripPersons.Select(p => ToolsMethod.GetPersonColliders(p, true)).ToArray().SummarizeArray();
			}
			foreach (KeyValuePair<PhysicalBehaviour, SoftConnection> keyValuePair in this.softConnections)
			{
				// Every connection starts each pass marked for removal. Only targets still
				// overlapping below are unmarked.
				keyValuePair.Value.shouldBeDeleted = true;
			}
			for (int i = 0; i < this.bufferLength; i++)
			{
				Collider2D collider2D = this.buffer[i];
				// When not Activated the loop does nothing, so the sweep removes every connection.
				if (this.Activated)
				{
					if (base.gameObject.layer == 10 && collider2D.gameObject.layer != 11)
					{
						// On layer 10, contacts not on layer 11 get a direct, lasting ignore with
						// the blade and every handle, and are never lodged.
						Physics2D.IgnoreCollision(collider2D, this.SharpCollider);
						foreach (Collider2D handle in this.Handles)
						{
							Physics2D.IgnoreCollision(collider2D, handle);
						}
					}
					else
					{
						bool ignoredByOtherCollider = false;
						foreach (Collider2D ownCollider in from c1 in base.gameObject.GetComponents<Collider2D>()
						where c1 != this.SharpCollider && !this.Handles.Contains(c1)
						select c1)
						{
							if (Physics2D.GetIgnoreCollision(collider2D, ownCollider))
							{
								// If any other collider of this object already ignores the target,
								// the ignore is extended to the blade and handles, and lodging is
								// skipped.
								ignoredByOtherCollider = true;
								Physics2D.IgnoreCollision(collider2D, this.SharpCollider);
								foreach (Collider2D handle in this.Handles)
								{
									Physics2D.IgnoreCollision(collider2D, handle);
								}
								break;
							}
						}
						if (!gripColliders.Contains(collider2D) && !ignoredByOtherCollider && (!this.workWithOnlyPhys || collider2D.gameObject.GetComponent<PhysicalBehaviour>()))
						{
							PhysicalBehaviour physicalBehaviour;
							SoftConnection softConnection;
							if (collider2D.transform.root == base.transform.root || !Global.main.PhysicalObjectsInWorldByTransform.TryGetValue(collider2D.transform, out physicalBehaviour))
							{
								// Targets on this object's own root, or not registered as physical
								// objects, are ignored for good rather than lodged.
								Physics2D.IgnoreCollision(this.SharpCollider, collider2D, true);
								foreach (Collider2D handle in this.Handles)
								{
									Physics2D.IgnoreCollision(collider2D, handle, true);
								}
							}
							else if (this.softConnections.TryGetValue(physicalBehaviour, out softConnection))
							{
								// An existing connection survives only while its collider, joint
								// and target are all alive. Its anchor then follows the new hit
								// point and its strength is updated.
								softConnection.shouldBeDeleted = (!softConnection.coll || !softConnection.joint || !softConnection.phys);
								if (!softConnection.shouldBeDeleted)
								{
									Vector3 hitPoint = this.GetHitPoint(collider2D);
									softConnection.joint.anchor = softConnection.phys.transform.InverseTransformPoint(hitPoint);
									softConnection.joint.maxForce = connectionStrength;
									softConnection.joint.maxTorque = connectionStrength;
								}
							}
							else if (shouldSaw && physicalBehaviour.Properties.Softness >= this.MinSoftness && (!Physics2D.GetIgnoreCollision(this.SharpCollider, collider2D) || this.softConnections.Any(c => c.Key.gameObject == collider2D.gameObject)))
							{
								// A new lodge needs a softness of at least MinSoftness, and the
								// pair must not already ignore each other unless a connection on
								// the same GameObject exists.
								this.SoftConnect(physicalBehaviour, collider2D, connectionStrength);
							}
						}
					}
				}
			}
			// Each round removes the first marked entry outside the foreach, since changing a
			// dictionary while enumerating it throws. The rounds repeat until none is marked.
			// Ignores are released through IgnoreCollisionStackController only when the collider
			// still exists.
			while (true)
			{
				KeyValuePair<PhysicalBehaviour, SoftConnection>? marked = null;
				foreach (KeyValuePair<PhysicalBehaviour, SoftConnection> connection in this.softConnections)
				{
					if (connection.Value.shouldBeDeleted)
					{
						marked = connection;
						if (!connection.Value.coll)
						{
							break;
						}
						IgnoreCollisionStackController.IgnoreCollisionSubstituteMethod(connection.Value.coll, this.SharpCollider, false);
						foreach (Collider2D handle in this.Handles)
						{
							IgnoreCollisionStackController.IgnoreCollisionSubstituteMethod(connection.Value.coll, handle, false);
						}
						break;
					}
				}
				if (marked == null)
				{
					break;
				}
				KeyValuePair<PhysicalBehaviour, SoftConnection> removed = marked.Value;
				if (removed.Value.joint)
				{
					UnityEngine.Object.Destroy(removed.Value.joint);
				}
				this.softConnections.Remove(removed.Key);
				// Tells this object's own components that the blade left the victim, with Active
				// false.
				base.gameObject.SendMessage("DislodgedBladeSharp", new PhysicalBehaviour.Penetration
				{
					Active = false,
					Victim = removed.Key,
					Duration = 1f,
					Stabber = this.PhysicalBehaviour
				}, SendMessageOptions.DontRequireReceiver);
			}
		}

		private void OnDisable()
		{
			// Disabling runs the full release, so a disabled blade keeps no joints. A later
			// OnDestroy finds the dictionary already empty.
			this.OnDestroy();
		}

		private void OnDestroy()
		{
			foreach (KeyValuePair<PhysicalBehaviour, SoftConnection> keyValuePair in this.softConnections)
			{
				UnityEngine.Object.Destroy(keyValuePair.Value.joint);
				// The collision ignores pushed on lodging are undone, as the sweep does.
				if (keyValuePair.Value.coll)
				{
					IgnoreCollisionStackController.IgnoreCollisionSubstituteMethod(keyValuePair.Value.coll, this.SharpCollider, false);
					foreach (Collider2D handle in this.Handles)
					{
						IgnoreCollisionStackController.IgnoreCollisionSubstituteMethod(keyValuePair.Value.coll, handle, false);
					}
				}
			}
			this.softConnections.Clear();
		}

		public void OnBeforeSerialise()
		{
			// Only live, unmarked connections are saved. A victim without a SerialisableIdentity
			// throws inside the try and is saved as default(Guid).
			this.SerialisableVictims = (from p in this.softConnections
			where !p.Value.shouldBeDeleted && p.Value.phys && p.Value.joint && p.Value.coll
			select p).Select(delegate(KeyValuePair<PhysicalBehaviour, SoftConnection> p)
			{
				SoftConnection value = p.Value;
				Guid result;
				try
				{
					result = value.phys.GetComponent<SerialisableIdentity>().UniqueIdentity;
				}
				catch (Exception)
				{
					result = default(Guid);
				}
				return result;
			}).ToArray();
		}

		public void OnAfterDeserialise(List<GameObject> gameobjects)
		{
			// The query is deferred, so each lookup below walks every loaded object's children
			// again.
			IEnumerable<SerialisableIdentity> identities = gameobjects.SelectMany(c => c.GetComponentsInChildren<SerialisableIdentity>());
			for (int i = 0; i < this.SerialisableVictims.Length; i++)
			{
				SerialisableIdentity serialisableIdentity = identities.FirstOrDefault(s => s.UniqueIdentity == this.SerialisableVictims[i]);
				PhysicalBehaviour physicalBehaviour;
				if (!serialisableIdentity || !serialisableIdentity.TryGetComponent<PhysicalBehaviour>(out physicalBehaviour))
				{
					Debug.LogWarning(string.Format("Victim with ID {0} does not exist", this.SerialisableVictims[i]));
				}
				else if (!physicalBehaviour)
				{
					Debug.LogWarning("Stab victim is null");
				}
				else
				{
					// Re-lodging goes through SoftConnect with strength 2 and the victim's first
					// Collider2D, so stab, shot and slice messages are sent again on load.
					this.SoftConnect(physicalBehaviour, physicalBehaviour.GetComponent<Collider2D>(), 2f);
				}
			}
		}

		private void SoftConnect(PhysicalBehaviour otherPhys, Collider2D coll, float connectionStrength)
		{
			if (!otherPhys)
			{
				return;
			}
			if (!coll)
			{
				return;
			}
			Vector2 hitPoint = this.GetHitPoint(coll);
			// The joint lives on the victim and is tied to this rigidbody. Its anchor is the hit
			// point in the victim's local space.
			FrictionJoint2D frictionJoint2D = otherPhys.gameObject.AddComponent<FrictionJoint2D>();
			frictionJoint2D.autoConfigureConnectedAnchor = true;
			frictionJoint2D.enableCollision = true;
			frictionJoint2D.maxForce = connectionStrength;
			frictionJoint2D.connectedBody = this.PhysicalBehaviour.rigidbody;
			frictionJoint2D.maxTorque = connectionStrength;
			frictionJoint2D.anchor = otherPhys.transform.InverseTransformPoint(hitPoint);
			// These ignores are pushed with true through IgnoreCollisionStackController and later
			// released with matching false calls in the sweep or OnDestroy.
			IgnoreCollisionStackController.IgnoreCollisionSubstituteMethod(coll, this.SharpCollider, true);
			foreach (Collider2D collider2D in this.Handles)
			{
				IgnoreCollisionStackController.IgnoreCollisionSubstituteMethod(coll, collider2D, true);
			}
			Stabbing stabbing = new Stabbing(this.PhysicalBehaviour, otherPhys, ((Vector2)(base.transform.position - otherPhys.transform.position)).normalized, hitPoint);
			otherPhys.SendMessage("Stabbed", stabbing, SendMessageOptions.DontRequireReceiver);
			// DmgTimesAmount is a float, so 2 gives two shots and 2.5 gives three (i = 0, 1, 2).
			// Each shot deals BaseDamage times damageMultiplier, 65 by default.
			for (int i = 0; i < this.DmgTimesAmount; i++)
			{
				otherPhys.SendMessage("Shot", new Shot(((Vector2)(base.transform.position - otherPhys.transform.position)).normalized, hitPoint, this.BaseDamage * this.damageMultiplier, true, null), SendMessageOptions.DontRequireReceiver);
			}
			this.ProcessAllPhys(otherPhys);
			LimbBehaviour limbBehaviour;
			if (otherPhys.gameObject.TryGetComponent<LimbBehaviour>(out limbBehaviour))
			{
				this.ProcessLimb(limbBehaviour);
			}
			// Random.value lies in 0–1, so a SliceChance of 0.3 slices when the value exceeds 0.7.
			// A SliceChance of 0 never slices.
			if (this.ShouldSlice && UnityEngine.Random.value > 1f - this.SliceChance)
			{
				if (this.SliceOnlyDeads)
				{
					// With SliceOnlyDeads, only a limb at zero health or below is sliced; a target
					// that is not a limb never is.
					if (limbBehaviour && limbBehaviour.Health <= 0f)
					{
						otherPhys.SendMessage("Slice");
					}
				}
				else
				{
					otherPhys.SendMessage("Slice");
				}
			}
			base.gameObject.SendMessage("Lodged", stabbing, SendMessageOptions.DontRequireReceiver);
			// Uses Add, so the victim must not already have an entry.
			this.softConnections.Add(otherPhys, new SoftConnection(frictionJoint2D, otherPhys, coll));
		}

		protected virtual void ProcessLimb(LimbBehaviour limbBehaviour)
		{
			this.ProcessLimbAction?.Invoke(limbBehaviour);
		}

		protected virtual void ProcessAllPhys(PhysicalBehaviour PBehaviour)
		{
			this.ProcessPBAction?.Invoke(PBehaviour);
		}

		private Vector2 GetHitPoint(Collider2D coll)
		{
			// Takes the target's point nearest this transform, then the blade's point nearest
			// that, giving a contact point on the blade.
			Vector2 point = coll.ClosestPoint(base.transform.position);
			return this.SharpCollider.ClosestPoint(point);
		}

		public float damageMultiplier = 1f;

		public float BaseDamage = 65f;

		public float DmgTimesAmount = 2f;

		[SkipSerialisation]
		public PhysicalBehaviour PhysicalBehaviour;

		[SkipSerialisation]
		public Collider2D SharpCollider;

		[SkipSerialisation]
		public float ConnectionStrength = 1600f;

		[SkipSerialisation]
		public float MinSpeed = 0.01f;

		[SkipSerialisation]
		public float MinSoftness;

		[SkipSerialisation]
		public LayerMask LayerMask = 10752;

		[HideInInspector]
		public Guid[] SerialisableVictims = new Guid[0];

		private int bufferLength;

		private readonly Collider2D[] buffer = new Collider2D[16];

		public bool ShouldSlice = true;

		public bool SliceOnlyDeads = true;

		public bool NotCollideWithGrip = true;

		public bool workWithOnlyPhys = true;

		public List<Collider2D> Handles = new List<Collider2D>();

		/// <summary>
		/// Writing this field directly skips the SliceChance clamp.
		/// </summary>
		public float m_SliceChance;

		public bool m_Activated = true;

		public bool canSwitchModes = true;

		public bool canOnlyDisable;

		[SkipSerialisation]
		public readonly Dictionary<PhysicalBehaviour, SoftConnection> softConnections = new Dictionary<PhysicalBehaviour, SoftConnection>();

		[SkipSerialisation]
		public UnityAction<LimbBehaviour> ProcessLimbAction;

		[SkipSerialisation]
		public UnityAction<PhysicalBehaviour> ProcessPBAction;

		/// <summary>
		/// Holds one lodged victim: its joint, its PhysicalBehaviour and the collider whose
		/// collision ignores were pushed.
		/// </summary>
		public class SoftConnection
		{
			public SoftConnection(FrictionJoint2D joint, PhysicalBehaviour phys, Collider2D coll)
			{
				this.joint = joint;
				this.phys = phys;
				this.coll = coll;
				this.shouldBeDeleted = false;
			}

			[NonSerialized]
			public FrictionJoint2D joint;

			public PhysicalBehaviour phys;

			public Collider2D coll;

			[NonSerialized]
			public bool shouldBeDeleted;
		}
	}
}
