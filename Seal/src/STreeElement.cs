using System.Collections;
using System.Collections.Generic;

namespace Seal.Collections
{
	/// <summary>A tree node holding a value, its parent and its children; enumerates its children.</summary>
	public class STreeElement : IEnumerable<STreeElement>
	{
		public STreeElement(object value)
		{
			Value = value;
			Children = new List<STreeElement>();
		}

		public object Value { get; set; }
		public STreeElement Parent { get; private set; }
		public List<STreeElement> Children { get; private set; }

		/// <summary>Appends child below this node and returns it.</summary>
		public STreeElement Add(STreeElement child)
		{
			child.Parent = this;
			Children.Add(child);
			return child;
		}

		public IEnumerator<STreeElement> GetEnumerator() { return Children.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
