/*
 * Safe-handle wrappers for a loaded module and an activation context, letting the runtime release
 * them through FreeLibrary and ReleaseActCtx.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace LogStormStudio.Wnd.OokiiDialogs
{
	[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
	class SafeModuleHandle : SafeHandle
	{
		public SafeModuleHandle()
			: base(IntPtr.Zero, true)
		{
		}

		public override bool IsInvalid
		{
			// Only zero is treated as invalid for a module handle.
			get { return handle == IntPtr.Zero; }
		}

		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
		protected override bool ReleaseHandle()
		{
			return NativeMethods.FreeLibrary(handle);
		}
	}

	[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
	class ActivationContextSafeHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		/// <summary>
		/// The base class treats both 0 and -1 as invalid.
		/// </summary>
		public ActivationContextSafeHandle()
			: base(true)
		{
		}

		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
		protected override bool ReleaseHandle()
		{
			NativeMethods.ReleaseActCtx(handle);
			// Reports success whatever ReleaseActCtx does.
			return true;
		}
	}
}
