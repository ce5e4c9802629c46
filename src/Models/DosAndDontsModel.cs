/*
 * Holds two string lists, Dos and Donts; each is null until set.
 */
using System.Collections.Generic;

namespace SmartSensor.Models
{
    public class DosAndDontsModel
    {
        public List<string> Dos { get; set; }
        public List<string> Donts { get; set; }
    }
}
