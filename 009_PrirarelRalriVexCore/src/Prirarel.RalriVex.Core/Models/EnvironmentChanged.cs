/*
 * Records a switch between two Environment values; the new and old values are fixed at
 * construction and are read-only afterwards.
 */
using System;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.Models
{
    public class EnvironmentChanged
    {
        public EnvironmentChanged(Environment newEnvironment, Environment oldEnvironment)
        {
            NewEnvironment = newEnvironment;
            OldEnvironment = oldEnvironment;
        }

        public Environment NewEnvironment { get; }

        public Environment OldEnvironment { get; }
    }
}
