/*
 * Declares four storage location values alongside an empty part of the static partial Settings
 * class.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.PM;

namespace BelroRex.Utils
{
	internal enum StorageLocation
	{
		Local, Temp, Roaming, AllUsers
	}

	internal static partial class Settings
	{
	}
}
