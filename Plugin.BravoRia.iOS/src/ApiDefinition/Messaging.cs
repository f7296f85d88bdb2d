/*
 * Declares typed entry points into the Objective-C runtime's message-send functions so managed
 * code can call native methods by selector. Each declaration binds to either objc_msgSend, which
 * looks the selector up on the receiver's own class, or objc_msgSendSuper, which starts lookup at
 * a superclass. The C# signature decides how the arguments are passed and how the result is read.
 * Callers such as BGateDevice pick a declaration by its return and argument types and pass a
 * receiver and a selector handle. They choose the Super form by comparing their own assembly with
 * this_assembly.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using ObjCRuntime;
using Foundation;

namespace ApiDefinition {
	/// <summary>
	/// Each name spells the return type, then the native function, then the argument types after
	/// the selector in order, so int_objc_msgSend_int_IntPtr returns an int and passes an int and
	/// then a pointer.
	/// </summary>
	class Messaging {
		/// <summary>
		/// All imports resolve their native symbol from this runtime library, which lets several
		/// managed names share one symbol with different signatures.
		/// </summary>
		const string LIBOBJC_DYLIB = "/usr/lib/libobjc.dylib";

		/// <summary>
		/// Bound classes compare this with GetType().Assembly. An instance whose runtime type is in
		/// this assembly sends to itself. A subclass from another assembly sends to the superclass
		/// implementation, so its own exported override of the same selector is not re-entered.
		/// </summary>
		internal static Assembly this_assembly = typeof (Messaging).Assembly;

		/// <summary>
		/// Sends a selector with no arguments and reads a pointer-sized result, such as the object
		/// returned by init or an NSString returned by a getter.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static IntPtr IntPtr_objc_msgSend (IntPtr receiver, IntPtr selector);
		
		/// <summary>
		/// The receiver for the Super forms is a pointer to an objc_super structure, which names
		/// the object and the class where lookup starts; BGateDevice supplies it as SuperHandle.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static IntPtr IntPtr_objc_msgSendSuper (IntPtr receiver, IntPtr selector);
		
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static IntPtr IntPtr_objc_msgSend_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1);
		
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static IntPtr IntPtr_objc_msgSendSuper_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1);

		/// <summary>
		/// The arguments are declared as float, so they travel as 32-bit values, and the native
		/// method must take float parameters; a prototype that does not match the native signature
		/// passes values where the method does not read them.
		/// </summary>
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static IntPtr IntPtr_objc_msgSend_float_float (IntPtr receiver, IntPtr selector, float arg1, float arg2);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static IntPtr IntPtr_objc_msgSendSuper_float_float (IntPtr receiver, IntPtr selector, float arg1, float arg2);
		
		/// <summary>
		/// nint is pointer-width, so this matches NSInteger results: 64 bits on 64-bit devices and
		/// 32 bits on 32-bit ones.
		/// </summary>
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static nint nint_objc_msgSend (IntPtr receiver, IntPtr selector);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static nint nint_objc_msgSendSuper (IntPtr receiver, IntPtr selector);
		
		/// <summary>
		/// Reads a fixed 32-bit result, for native methods declared with int rather than NSInteger.
		/// </summary>
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static int int_objc_msgSend (IntPtr receiver, IntPtr selector);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static int int_objc_msgSendSuper (IntPtr receiver, IntPtr selector);

		/// <summary>
		/// Void sends with one pointer argument serve setters; BGateDevice passes an NSString it
		/// creates just for the call.
		/// </summary>
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static void void_objc_msgSend_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static void void_objc_msgSendSuper_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static void void_objc_msgSend_int (IntPtr receiver, IntPtr selector, int arg1);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static void void_objc_msgSendSuper_int (IntPtr receiver, IntPtr selector, int arg1);

		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static void void_objc_msgSend_nint (IntPtr receiver, IntPtr selector, nint arg1);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static void void_objc_msgSendSuper_nint (IntPtr receiver, IntPtr selector, nint arg1);

		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static bool bool_objc_msgSend (IntPtr receiver, IntPtr selector);

		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static bool bool_objc_msgSendSuper (IntPtr receiver, IntPtr selector);

		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static void void_objc_msgSend_bool (IntPtr receiver, IntPtr selector, bool arg1);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static void void_objc_msgSendSuper_bool (IntPtr receiver, IntPtr selector, bool arg1);

		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static int int_objc_msgSend_int_IntPtr (IntPtr receiver, IntPtr selector, int arg1, IntPtr arg2);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static int int_objc_msgSendSuper_int_IntPtr (IntPtr receiver, IntPtr selector, int arg1, IntPtr arg2);

		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static int int_objc_msgSend_int (IntPtr receiver, IntPtr selector, int arg1);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static int int_objc_msgSendSuper_int (IntPtr receiver, IntPtr selector, int arg1);

		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static int int_objc_msgSend_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static int int_objc_msgSendSuper_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1);

		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static int int_objc_msgSend_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static int int_objc_msgSendSuper_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2);

		/// <summary>
		/// The number of arguments in the name must equal the native method's parameter count; this
		/// one sends one pointer and five nints, each at native width.
		/// </summary>
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static int int_objc_msgSend_IntPtr_nint_nint_nint_nint_nint (IntPtr receiver, IntPtr selector, IntPtr arg1, nint arg2, nint arg3, nint arg4, nint arg5, nint arg6);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static int int_objc_msgSendSuper_IntPtr_nint_nint_nint_nint_nint (IntPtr receiver, IntPtr selector, IntPtr arg1, nint arg2, nint arg3, nint arg4, nint arg5, nint arg6);

		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static int int_objc_msgSend_IntPtr_nint_nint_nint_nint (IntPtr receiver, IntPtr selector, IntPtr arg1, nint arg2, nint arg3, nint arg4, nint arg5);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static int int_objc_msgSendSuper_IntPtr_nint_nint_nint_nint (IntPtr receiver, IntPtr selector, IntPtr arg1, nint arg2, nint arg3, nint arg4, nint arg5);

		/// <summary>
		/// This form takes one pointer and seven nint arguments.
		/// </summary>
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static int int_objc_msgSend_IntPtr_nint_nint_nint_nint_nint_nint_nint (IntPtr receiver, IntPtr selector, IntPtr arg1, nint arg2, nint arg3, nint arg4, nint arg5, nint arg6, nint arg7, nint arg8);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static int int_objc_msgSendSuper_IntPtr_nint_nint_nint_nint_nint_nint_nint (IntPtr receiver, IntPtr selector, IntPtr arg1, nint arg2, nint arg3, nint arg4, nint arg5, nint arg6, nint arg7, nint arg8);

		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static int int_objc_msgSend_IntPtr_nint_nint (IntPtr receiver, IntPtr selector, IntPtr arg1, nint arg2, nint arg3);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static int int_objc_msgSendSuper_IntPtr_nint_nint (IntPtr receiver, IntPtr selector, IntPtr arg1, nint arg2, nint arg3);

		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static int int_objc_msgSend_nint (IntPtr receiver, IntPtr selector, nint arg1);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static int int_objc_msgSendSuper_nint (IntPtr receiver, IntPtr selector, nint arg1);

		/// <summary>
		/// These forms take only native-width integers with no leading pointer: four here and two
		/// in the next pair.
		/// </summary>
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static int int_objc_msgSend_nint_nint_nint_nint (IntPtr receiver, IntPtr selector, nint arg1, nint arg2, nint arg3, nint arg4);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static int int_objc_msgSendSuper_nint_nint_nint_nint (IntPtr receiver, IntPtr selector, nint arg1, nint arg2, nint arg3, nint arg4);

		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public extern static int int_objc_msgSend_nint_nint (IntPtr receiver, IntPtr selector, nint arg1, nint arg2);
		
		[DllImport(LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public extern static int int_objc_msgSendSuper_nint_nint (IntPtr receiver, IntPtr selector, nint arg1, nint arg2);
	}
}
