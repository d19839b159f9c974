/*
 * Pairs a display name with a WPF resource dictionary loaded from the given URI; setting Source
 * loads the dictionary in the constructor, so a bad URI fails there.
 */
using MahApps.Metro;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;


namespace AppFirmaCYLARIA.ViewModel
{
    [DebuggerDisplay("apptheme={Name}, theme={Theme}, res={Resources.Source}")]
    public class AppTheme
    {
        public ResourceDictionary Resources
        {
            get;
            private set;
        }

        public String Name
        {
            get;
            private set;
        }

        public AppTheme(String name, Uri resourceAddress)
        {
            // A null name throws ArgumentException, while a null URI throws ArgumentNullException.
            if (name == null)
                throw new ArgumentException("name");
            if (resourceAddress == null)
                throw new ArgumentNullException("resourceAddress");
            this.Name = name;
            this.Resources = new ResourceDictionary() { Source = resourceAddress };
        }
    }
}
