/*
 * Facebook post wrapper over the generic Portal.Post that reads name, picture and link addresses,
 * caption, description, icon and type through portal.dll. A post can be wrapped from a raw handle
 * or taken over from a generic Post. IsFacebookPost asks native whether a post's handle is a
 * Facebook post. Every property calls native on each read and converts the returned pointer to a
 * string.
 */
using Peru;
using Portal.Classes;
using System;
using System.Runtime.InteropServices;

namespace Portal.Facebook
{
    public class Post : global::Portal.Post
    {
        [DllImport("portal.dll", EntryPoint = "PORTAL_Facebook_FacebookPost_IsFacebookPost", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int PORTAL_Facebook_FacebookPost_IsFacebookPost(IntPtr instance);
        
        [DllImport("portal.dll", EntryPoint = "PORTAL_Facebook_FacebookPost_GetPictureURI", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetPictureURI(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Facebook_FacebookPost_GetLinkURI", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetLinkURI(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Facebook_FacebookPost_GetCaption", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetCaption(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Facebook_FacebookPost_GetName", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetName(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Facebook_FacebookPost_GetDescription", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetDescription(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Facebook_FacebookPost_GetIconURI", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetIconURI(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Facebook_FacebookPost_GetType", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetType(IntPtr instance);

	    

        /// <summary>
        /// The new wrapper shares the generic post's native handle. Clearing OwnsInstance on the
        /// source leaves only this wrapper marked as owning that handle.
        /// </summary>
        public Post(global::Portal.Post post)
            : base(post.Instance)
        {
            post.OwnsInstance = false;
        }

	    public Post(IntPtr _Instance) : base(_Instance)
	    {
	    }

	    /// <summary>
	    /// True only when native returns PORTAL_TRUE. post must not be null, since its Instance is
	    /// read first.
	    /// </summary>
	    public static bool IsFacebookPost(Post post)
	    {
            return PORTAL_Facebook_FacebookPost_IsFacebookPost(post.Instance) == Types.PORTAL_TRUE;
	    }

	    public string Name
	    {
            // Each getter passes the native pointer to Utils.getStringFromIntPtr with no
            // zero-pointer check of its own.
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetName(Instance));}
	    }

	    public string PictureURI
	    {
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetPictureURI(Instance));}
	    }

	    public string LinkURI
	    {
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetLinkURI(Instance));}
	    }

	    public string Caption
	    {
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetCaption(Instance));}
	    }

	    public string Description
	    {
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetDescription(Instance));}
	    }

	    public string IconURI
	    {	
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetIconURI(Instance)); }
	    }

	    public string TypePost
	    {
            // Maps to the native GetType export and is unrelated to object.GetType.
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetType(Instance));}
	    }
    }
}
