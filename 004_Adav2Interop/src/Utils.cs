/*
 * Shared helpers for the interop layer: the native DLL name used by every import, reading native
 * wide strings and zero-terminated double lists, and display names for medium types.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Adav2.Interop
{
	public class Utils
	{
        public const string ADAV_DLL_NAME = "adav2.dll";

        public static string GetStringFromIntPtr(IntPtr p)
		{
            return Marshal.PtrToStringUni(p);
        }


		/// <summary>
		/// Reads 8-byte doubles one at a time until a 0.0 entry. Memory holding [48.0, 40.0, 0.0]
		/// yields [48.0, 40.0], and a leading 0.0 yields an empty list.
		/// </summary>
		public static List<double> GetDoublesFromIntPtr(IntPtr p)
		{
			double[] a = new double[1];
			List<double> l = new List<double>();
			Marshal.Copy(p, a, 0, 1);
			while (a[0] != 0.0)
			{
				l.Add(a[0]);
				long v = p.ToInt64();
				v += 8;
				p = new IntPtr(v);
				Marshal.Copy(p, a, 0, 1);
			}
			return l;
		}

		/// <summary>
		/// UNKNOWN, NONE and any unlisted value return an empty string.
		/// </summary>
		public static string MediumTypeToString(Types.MediumType mediumType)
		{
			switch (mediumType)
			{
				case Types.MediumType.CD_ROM: return "CD-ROM";
				case Types.MediumType.CD_R: return "CD-R";
				case Types.MediumType.CD_RW: return "CD-RW";
				case Types.MediumType.DVD_ROM: return "DVD-ROM";
				case Types.MediumType.DVD_RAM: return "DVD-RAM";
				case Types.MediumType.DVD_DASH_R: return "DVD-R";
				case Types.MediumType.DVD_DASH_RW: return "DVD-RW";
				case Types.MediumType.DVD_PLUS_R: return "DVD+R";
				case Types.MediumType.DVD_PLUS_RW: return "DVD+RW";
				case Types.MediumType.DVD_PLUS_R_DL: return "DVD+R DL";
				case Types.MediumType.DVD_DASH_R_DL: return "DVD-R DL";
				case Types.MediumType.BD_ROM: return "BD-ROM";
				case Types.MediumType.BD_R: return "BD-R";
				case Types.MediumType.BD_RE: return "BD-RE";
				default: return "";
			}
		}
	}
}
