/*
 * Pages through Facebook posts held by a native result object. GetPostCount and GetPost read what
 * has been fetched so far, and FetchNextPage asks native for more.
 */
using Peru;
using System;
using System.Runtime.InteropServices;

namespace Portal.Facebook
{
    public class GetPostsResult : BaseObject
    {
        [DllImport("portal.dll", EntryPoint = "PORTAL_Facebook_GetPostsResult_fetchNextPage", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int PORTAL_Facebook_GetPostsResult_fetchNextPage(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Facebook_GetPostsResult_getPostCount", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int PORTAL_Facebook_GetPostsResult_getPostCount(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Facebook_GetPostsResult_getPost", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Facebook_GetPostsResult_getPost(IntPtr instance, int index);

	    public GetPostsResult(IntPtr _Instance) : base(_Instance)
	    {
	    }

	    public void FetchNextPage()
	    {
		    // The native int result is discarded, so this method reports nothing to the caller.
		    PORTAL_Facebook_GetPostsResult_fetchNextPage(Instance);
	    }

	    public int GetPostCount()
	    {
		    return PORTAL_Facebook_GetPostsResult_getPostCount(Instance);
	    }

	    public Post GetPost(int index)
	    {
            // A new Post wrapper is built on each call, with no zero-pointer check and no index
            // check on the managed side.
            return new Post(PORTAL_Facebook_GetPostsResult_getPost(Instance, index));
	    }
    }
}
