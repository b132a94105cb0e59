/*
 * Handle wrapper returned by Youtube.uploadVideo, adding no members to BaseObject.
 */
using System;

namespace Portal
{
    public class Video : Peru.BaseObject
    {
        public Video(IntPtr _instance) : base(_instance) { }
    }
}
