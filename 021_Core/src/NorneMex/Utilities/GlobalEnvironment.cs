using System;
using System.Diagnostics;

namespace NorneMex.Utilities
{
    public class GlobalEnvironment
    {
        /// <summary>
        /// Vendor checks are exact, case-sensitive List.Contains matches against the constants
        /// below.
        /// </summary>
        public class ThirdPartyVendors
        {
            public ThirdPartyVendors(ThirdPartyVendors other)
            {
                // GetRange gives the copy its own list, so later Add calls do not affect the other
                // instance.
                vendors = other.vendors.GetRange(0, other.vendors.Count);
            }

            public ThirdPartyVendors()
            {
                vendors = new System.Collections.Generic.List<String>();
            }

            /// <summary>
            /// Duplicates are not filtered.
            /// </summary>
            public void Add(string tpv)
            {
                vendors.Add(tpv);
            }

            public bool IsCampden()
            {
                return vendors.Contains(StringCampden);
            }

            public bool IsPanlab()
            {
                return vendors.Contains(StringPanlab);
            }

            /// <summary>
            /// Returns the live list, so it reflects later Add calls.
            /// </summary>
            public System.Collections.Generic.IReadOnlyList<string> GetVendorList()
            {
                return vendors;
            }

            private readonly System.Collections.Generic.List<string> vendors;
        }

        /// <summary>
        /// Gets or sets the name of the Program/GUI
        /// </summary>
        /// <value>Name of the Program/GUI</value>
        public string ProgramName { get; set; }

        /// <summary>
        /// Gets or sets the Version of the Program/GUI
        /// </summary>
        /// <value>Version of the Program/GUI</value>
        public Version ProgramVersion { get; set; }

        /// <summary>
        /// Gets or sets the Index of this instance, it's a zero based number.
        /// </summary>
        /// <value>The Index of this instance.</value>
        public int InstanceIndex { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of instances that can run in parallel on this machine.
        /// </summary>
        /// <value>The maximum instance count.</value>
        public int MaxInstanceCount { get; set; }

        ///<summary>
        /// if true, every SDK Method will do --exactly-- what the caller asks it to do... keep in mind that this is not VB release mode.
        /// Compiler optimization on SDK Side therefore still apply!
        ///</summary>
        public bool DebugMode { get; set; }

        ///<summary>
        /// if true, we are in test mode. 
        ///</summary>
        public bool TestMode { get; set; }

        ///<summary>
        /// if true, every unfinished feature that is being tested will work.
        ///</summary>
        public bool ExperimentalMode { get; set; }

        /// <summary>
        /// let you toggle a simulation mode to simulate an amplifier in case the example code is being started without an amplifier.
        /// </summary>
        public bool SimulationMode { get; set; }

        /// <summary>
        /// if true, a replay of data delivered by an amplifier or fakeamplifier will be replayed until DAQ is stopped.
        /// </summary>
        public bool ReplayUntilStop { get; set; }

        /// <summary>
        /// The trace level to be used for logging.
        /// </summary>
        public TraceLevel TraceLevel { get; set; }

        /// <summary>
        /// Read from the current culture on each access rather than stored. Copy therefore does not
        /// carry it, and the value depends on the calling thread.
        /// </summary>
        public string CultureName => System.Globalization.CultureInfo.CurrentCulture.Name;

        public System.Reflection.ProcessorArchitecture ProcessorArchitecture { get; set; }

        public ThirdPartyVendors ThirdPartyVendor { get; set; }

        public GlobalEnvironment()
        {
            // Keeps ThirdPartyVendor non-null. The vendor checks and Copy, whose copy constructor
            // reads other.vendors, depend on that.
            ThirdPartyVendor = new ThirdPartyVendors();
        }

        /// <summary>
        /// System.Version is immutable, so sharing ProgramVersion does not couple the copies. Only
        /// the vendor list needs a new instance.
        /// </summary>
        public GlobalEnvironment Copy()
        {
            return new GlobalEnvironment
            {
                ProgramName = ProgramName,
                ProgramVersion = ProgramVersion,
                InstanceIndex = InstanceIndex,
                MaxInstanceCount = MaxInstanceCount,
                ProcessorArchitecture = ProcessorArchitecture,
                DebugMode = DebugMode,
                TestMode = TestMode,
                ExperimentalMode = ExperimentalMode,
                SimulationMode = SimulationMode,
                ReplayUntilStop = ReplayUntilStop,
                TraceLevel = TraceLevel,
                ThirdPartyVendor = new ThirdPartyVendors(ThirdPartyVendor)
            };
        }

        private static readonly string StringCampden = "Campden";
        private static readonly string StringPanlab = "Panlab";
    }
}
