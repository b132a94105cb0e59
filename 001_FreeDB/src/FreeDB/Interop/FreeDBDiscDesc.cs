using System;
using System.Linq;
using System.Runtime.InteropServices;
using Peru;


namespace FreeDB.Interop
{
    public class FreeDBDiscDesc : BaseObject
    {
        #region FreeDB bridge declarations

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_DiscDesc_NextFromConstEnum(
          IntPtr pEnum
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_DiscDesc_GetCategory(
          IntPtr pDiscDesc
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern uint FreeDB_DiscDesc_GetDiscID(
          IntPtr pDiscDesc
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_DiscDesc_GetTitle(
          IntPtr pDiscDesc
        );

        #endregion


        #region Static methods (operations)

        /// <summary>
        /// Obtain next disc descriptor from native enumerator
        /// </summary>
        /// <param name="pEnum">Native enumerator handle</param>
        /// <returns>NULL: no more elements, not NULL: object with next element</returns>
        public static FreeDBDiscDesc GetNextFromEnum(
          IntPtr pEnum
        )
        {
            if (pEnum == IntPtr.Zero)
            {
                return null;
            }

            IntPtr pDiscDesc = FreeDB_DiscDesc_NextFromConstEnum(pEnum);
            if (pDiscDesc == IntPtr.Zero)
            {
                return null;
            }

            return new FreeDBDiscDesc(pDiscDesc);
        }


        /// <summary>
        /// Obtain next disc descriptor from enumerator object
        /// </summary>
        /// <param name="discsEnum">Enumerator object</param>
        /// <returns>NULL: no more elements, not NULL: object with next element</returns>
        public static FreeDBDiscDesc GetNextFromEnum(
          Peru.Enum discsEnum
        )
        {
            if (discsEnum == null)
            {
                return null;
            }

            return GetNextFromEnum(discsEnum.Instance);
        }

        #endregion


        #region Properties

        /// <summary>
        /// Latin1 category code (not displayed if default music)
        /// </summary>
        public string Category { get; private set; } = string.Empty;


        /// <summary>
        /// Title/Artist
        /// </summary>
        public string Title { get; private set; } = string.Empty;

        #endregion


        #region Construction

        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="_Instance">Handle of wrapped instance</param>
        public FreeDBDiscDesc(
          IntPtr _Instance
        ) : base(_Instance)
        {
            if (_Instance != IntPtr.Zero)
            {
                Category = Utils.getStringFromIntPtr(FreeDB_DiscDesc_GetCategory(_Instance));
                DiscID = FreeDB_DiscDesc_GetDiscID(_Instance);
                Title = Utils.getStringFromIntPtr(FreeDB_DiscDesc_GetTitle(_Instance));
            }
        }

        #endregion


        #region Access

        /// <summary>
        /// Disc ID (is a calculated hash)
        /// </summary>
        public UInt32 DiscID { get; private set; }

        #endregion
    }
}
