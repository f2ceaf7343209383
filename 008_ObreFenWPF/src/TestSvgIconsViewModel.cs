/*
 * Builds a sorted list of icon names from a resource dictionary, pairing each key with its style.
 */
using System.Collections.Generic;
using System.Linq;

namespace ObreFen.WPF
{
    public class TestSvgIconsViewModel
    {
        public TestSvgIconsViewModel()
        {
            try
            {
                var rd = new System.Windows.ResourceDictionary();

                // Keys are sorted with the default string comparer, and entries that aren't a
                // Style get a null IconStyle. A non-string key throws, which the empty catch
                // swallows, leaving Icons null.
                Icons = rd.Keys.Cast<string>().OrderBy(k => k).Select(k => new TestSvgIconModel(k, rd[k] as System.Windows.Style)).ToList();
            }
            catch
            {

            }
        }

        public List<TestSvgIconModel> Icons { get; set; }
    }

    public class TestSvgIconModel
    {
        public TestSvgIconModel(string iconName, System.Windows.Style iconStyle)
        {
            IconName = iconName;
            IconStyle = iconStyle;
        }

        public string IconName { get; set; }

        public System.Windows.Style IconStyle { get; set; }
    }
}
