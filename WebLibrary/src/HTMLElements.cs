/*
 * Gives a list of HTMLElement objects that callers use without casts: the typed methods pass
 * straight to CollectionBase's inner List. The CollectionBase hooks throw ArgumentException for
 * any other object, even one added through the untyped IList interface.
 */
using System;
using System.Collections;

namespace WebLibrary
{
	/// <summary>
	/// A strongly typed collection of HTMLElements.
	/// </summary>
	public class HTMLElements : CollectionBase
	{
		public int Add(HTMLElement value)
		{
			return List.Add(value);
		}

		public bool Contains(HTMLElement value)
		{
			return List.Contains(value);
		}

		public int IndexOf(HTMLElement value)
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, HTMLElement value)
		{
			List.Insert(index, value);
		}

		protected override void OnInsert(int index, object value)
		{
			if(!(value is HTMLElement))
			{
				throw new ArgumentException("value must be of type HTMLElement.", "value");
			}
		}

		protected override void OnRemove(int index, Object value)
		{
			if(!(value is HTMLElement))
			{
				throw new ArgumentException("value must be of type HTMLElement.", "value");
			}
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if(!(newValue is HTMLElement))
			{
				throw new ArgumentException("newValue must be of type HTMLElement.", "newValue");
			}
		}

		/// <summary>
		/// CollectionBase calls this before it inserts, removes or sets an item. A null value fails
		/// the type test, so nulls are rejected too.
		/// </summary>
		protected override void OnValidate(object value)
		{
			if(!(value is HTMLElement))
			{
				throw new ArgumentException("value must be of type HTMLElement.", "value");
			}
		}

		public void Remove(HTMLElement value)
		{
			List.Remove(value);
		}

		public bool IsSynchronized
		{
			get
			{
				return List.IsSynchronized;
			}
		}

		public HTMLElement this[int index]
		{
			get
			{
				// This cast cannot fail, because the hooks admit only HTMLElement values.
				return (HTMLElement)List[index];
			}
			set
			{
				List[index] = value;
			}
		}

		public object SyncRoot
		{
			get
			{
				return List.SyncRoot;
			}
		}
	}
}
