/*
 * Wraps a native BGateDevice object so that managed code can read and write its string properties.
 * The class handle is looked up once by name. Construction either sends init or adopts an existing
 * native pointer, and every constructor sets IsDirectBinding. Every property goes through
 * GetString or SetString, which send the named selector either directly or to the superclass,
 * depending on that flag.
 */
using System;
using System.ComponentModel;
using Foundation;
using ObjCRuntime;

namespace Plugin.BravoRia.iOS {
	/// <summary>
	/// Stores a BGate device. Has a bluetooth name, serial number, addresses and Wi-Fi settings.
	/// </summary>
	[Register("BGateDevice", true)]
	public class BGateDevice : NSObject {
		/// <summary>
		/// Resolved once, when the type is first used. ClassHandle returns it, so the runtime
		/// treats instances as the existing native class rather than registering a new one,
		/// matching the true argument to Register.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr class_ptr = Class.GetHandle ("BGateDevice");

		public override IntPtr ClassHandle {
			get { return class_ptr; }
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public BGateDevice () : base (NSObjectFlag.Empty)
		{
			// Must be set before the init send, because it decides which send path is taken; a
			// subclass from another assembly takes the Super path.
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
			// init may return a different object than the receiver, so the returned pointer, not
			// the original Handle, becomes this wrapper's handle.
			if (IsDirectBinding)
				InitializeHandle (ApiDefinition.Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("init")), "init");
			else
				InitializeHandle (ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (SuperHandle, Selector.GetHandle ("init")), "init");
		}

		/// <summary>
		/// For subclasses that perform their own native initialization; no init is sent here.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected BGateDevice (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
		}

		/// <summary>
		/// Wraps a native object that already exists, for example a BGateDevice pointer handed back
		/// by the runtime; no message is sent.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal BGateDevice (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
		}

		/// <summary>
		/// Sends a getter selector with no arguments and converts the returned NSString pointer to
		/// a managed string; a nil result comes back as null.
		/// </summary>
		string GetString (string selector)
		{
			if (IsDirectBinding)
				return NSString.FromHandle (ApiDefinition.Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle (selector)));
			return NSString.FromHandle (ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (SuperHandle, Selector.GetHandle (selector)));
		}

		void SetString (string selector, string value)
		{
			// Null is rejected before any native string is allocated, so a caller gets an
			// exception instead of sending nil.
			if (value == null)
				throw new ArgumentNullException ("value");
			IntPtr nativeValue = NSString.CreateNative (value);
			if (IsDirectBinding)
				ApiDefinition.Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle (selector), nativeValue);
			else
				ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (SuperHandle, Selector.GetHandle (selector), nativeValue);
			// Releases the temporary native string only after the send returns, which balances
			// CreateNative.
			NSString.ReleaseNative (nativeValue);
		}

		/// <summary>The BT address of the device.</summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual string address {
			[Export ("address")]
			get { return GetString ("address"); }
			[Export ("setAddress:")]
			set { SetString ("setAddress:", value); }
		}

		/// <summary>The BT name of the device.</summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual string bt_deviceName {
			// Selectors follow the Objective-C property naming rule. The getter uses the property
			// name. The setter is "set" plus the name with its first letter capitalised, plus a
			// colon, so bt_deviceName becomes setBt_deviceName:.
			[Export ("bt_deviceName")]
			get { return GetString ("bt_deviceName"); }
			[Export ("setBt_deviceName:")]
			set { SetString ("setBt_deviceName:", value); }
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual string bt_serialNumber {
			[Export ("bt_serialNumber")]
			get { return GetString ("bt_serialNumber"); }
			[Export ("setBt_serialNumber:")]
			set { SetString ("setBt_serialNumber:", value); }
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual string mac {
			// Read-only: no setter selector is exported, and the getter reads a selector separate
			// from macAddress.
			[Export ("mac")]
			get { return GetString ("mac"); }
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual string macAddress {
			[Export ("macAddress")]
			get { return GetString ("macAddress"); }
			[Export ("setMacAddress:")]
			set { SetString ("setMacAddress:", value); }
		}

		/// <summary>
		/// Like every property here, this value is held as text, so a numeric setting is written
		/// and read in its string form.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual string wifi_baudrate {
			[Export ("wifi_baudrate")]
			get { return GetString ("wifi_baudrate"); }
			[Export ("setWifi_baudrate:")]
			set { SetString ("setWifi_baudrate:", value); }
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual string wifi_dhcp {
			[Export ("wifi_dhcp")]
			get { return GetString ("wifi_dhcp"); }
			[Export ("setWifi_dhcp:")]
			set { SetString ("setWifi_dhcp:", value); }
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual string wifi_gateway {
			[Export ("wifi_gateway")]
			get { return GetString ("wifi_gateway"); }
			[Export ("setWifi_gateway:")]
			set { SetString ("setWifi_gateway:", value); }
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual string wifi_inactivityTime {
			[Export ("wifi_inactivityTime")]
			get { return GetString ("wifi_inactivityTime"); }
			[Export ("setWifi_inactivityTime:")]
			set { SetString ("setWifi_inactivityTime:", value); }
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual string wifi_port {
			[Export ("wifi_port")]
			get { return GetString ("wifi_port"); }
			[Export ("setWifi_port:")]
			set { SetString ("setWifi_port:", value); }
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual string wifi_subnetMask {
			[Export ("wifi_subnetMask")]
			get { return GetString ("wifi_subnetMask"); }
			[Export ("setWifi_subnetMask:")]
			set { SetString ("setWifi_subnetMask:", value); }
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual string wifi_version {
			[Export ("wifi_version")]
			get { return GetString ("wifi_version"); }
			[Export ("setWifi_version:")]
			set { SetString ("setWifi_version:", value); }
		}
	}
}
