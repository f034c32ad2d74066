using System;
using System.Runtime.InteropServices;

namespace Meltara.SSL
{
	/// <summary>
	/// An int at a fixed native address, so native code can write it through a pointer.
	/// </summary>
	public unsafe class int32BYREF
	{
		private int* value;

		public int32BYREF()
		{
			value=(int*)Marshal.AllocHGlobal(sizeof(int));
			*value=0;
		}
		~int32BYREF()
		{
			Marshal.FreeHGlobal((IntPtr)value);
		}

		public static explicit operator void*(int32BYREF Value)
		{
			return Value.value;
		}
		public static explicit operator int*(int32BYREF Value)
		{
			return Value.value;
		}
	}
}
