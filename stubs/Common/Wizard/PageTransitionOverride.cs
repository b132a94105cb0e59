// Stand-in for the maker's Common library: PageTransitionOverride, marks the Storyboard property of a page that the
// wizard plays instead of its own for the given page transitions.
using System;

namespace Common.Wizard
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class PageTransitionOverride : Attribute
    {
        public enum TransitionTypeEnum
        {
            TransitionIn,
            TransitionOut,
            BackwardsTransitionIn,
            BackwardsTransitionOut
        }

        public PageTransitionOverride(TransitionTypeEnum type)
        {
            TransitionType = type;
        }

        public TransitionTypeEnum TransitionType { get; }
    }
}
