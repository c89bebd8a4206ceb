using System;
using System.Web.UI;
using System.Collections;
using System.Collections.Generic;

namespace Lorrarex.Lib.Web.UI.Extensions
{
	public static class ControlExtensions
	{
		/// <summary>
		/// Finds the first child of <typeparamref name="T"/> that is recursively contained 
		/// within the specified <paramref name="self"/>.
		/// </summary>
		/// <typeparam name="T"/>
		/// <param name="self"/>
		/// <returns/>
		public static T FindChildByType<T>(this Control self) where T: class
		{
			// Depth-first search seeded with the direct children, so self is never tested. Later
			// siblings pop first, and the first match in that order wins, not the shallowest one.
			Stack stack = new Stack(self.Controls);

			while(stack.Count > 0)
			{
				Control control = stack.Pop() as Control;

				if(control is T)
					return control as T;

				foreach(Control child in control.Controls)
					stack.Push(child);
			}
			// Null, because T is constrained to a reference type.
			return default(T);
		}

		public static Control FindChildMatching(this Control self, Predicate<Control> matchChild)
		{
			Stack stack = new Stack(self.Controls);

			while(stack.Count > 0)
			{
				Control control = stack.Pop() as Control;

				if(matchChild(control))
					return control;

				foreach(Control child in control.Controls)
					stack.Push(child);
			}
			return null;
		}
	}
}
