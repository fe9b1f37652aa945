/*
 * Tracks which PersonBehaviour roots are holding this object and passes each grip or drop on to
 * optional callbacks. OnGripped and OnDrop look up a PersonBehaviour on the gripper's root and
 * update one shared list. isGripped and gripPersons both read that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELDETIX.Tools
{
	/// <summary>
	/// The bool argument is ignored; it only gives a constructor that creates the list.
	/// default(SerObjList&lt;T&gt;) leaves items null.
	/// </summary>
	public struct SerObjList<T>
	{
		public SerObjList(bool createList)
		{
			this.items = new List<T>();
		}

		public List<T> items;
	}

	public class OBJGripBehaviour : MonoBehaviour
    {
		[SkipSerialisation]
		public SerObjList<PersonBehaviour> m_gripPersons = new SerObjList<PersonBehaviour>(true);
		[SkipSerialisation]
		public UnityEngine.Events.UnityAction<GripBehaviour> onGrip;
		[SkipSerialisation]
		public UnityEngine.Events.UnityAction<GripBehaviour> onDrop;
		public bool isGripped
		{
			get
			{
				// Counts raw entries, so a destroyed person still counts until gripPersons is
				// read.
				return m_gripPersons.items.Count > 0;
			}
		}
		[SkipSerialisation]
		public PersonBehaviour[] gripPersons
		{
			get
			{
				var list = m_gripPersons.items;
				// Prunes the live list, so the removal of destroyed persons lasts beyond this
				// call.
				list.RemoveAll(p => p == null);
				return list.ToArray();
			}
		}

		public void OnGripped(GripBehaviour gripper)
		{
			PersonBehaviour item;
			if (gripper.transform.root.TryGetComponent<PersonBehaviour>(out item))
            {
				// A person gripping with two hands is added twice; each drop removes one entry, so
				// the counts stay balanced.
				m_gripPersons.items.Add(item);
            }
			if (this.onGrip != null)
			{
				this.onGrip(gripper);
			}
		}
		public void OnDrop(GripBehaviour formerGripper)
		{
			PersonBehaviour item;
			if (formerGripper.transform.root.TryGetComponent<PersonBehaviour>(out item) && m_gripPersons.items.Contains(item))
			{
				m_gripPersons.items.Remove(item);
			}
			if (this.onDrop != null)
			{
				this.onDrop(formerGripper);
			}
		}
	}
}
