/*
 * Pairs a display name with a WPF ResourceDictionary built from the given URI; assigning Source
 * makes WPF load the dictionary right away.
 */
using System;
using System.Windows;

namespace AppFirmaCYLARIA.ViewModel
{
    public class Accent
    {
        public string Name { get; set; }
        public ResourceDictionary Resources;

        public Accent()
        {
        }

        public Accent(string name, Uri resourceAddress)
        {
            this.Name = name;
            this.Resources = new ResourceDictionary() { Source = resourceAddress };
        }
    }
}
