// Stand-in for the maker's Common library: PageButtonEnableOverride, marks the bool property of a page that
// enables one of the wizard's buttons.
using System;

namespace Common.Wizard
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PageButtonEnableOverride : Attribute
    {
        public enum PageButtonTypeEnum
        {
            NextButton
        }

        public PageButtonEnableOverride(PageButtonTypeEnum button)
        {
            Button = button;
        }

        public PageButtonTypeEnum Button { get; }
    }
}
