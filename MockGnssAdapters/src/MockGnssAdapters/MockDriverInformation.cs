/*
 * Supplies fixed identity values for the mock driver; UniqueId re-parses one constant string, so
 * every read gives an equal Guid.
 */
using System;

using Brimeto.Ssi;

namespace MockGnssAdapters
{
    internal class MockDriverInformation : IDriverInformation
    {
        public Guid UniqueId => new Guid("12326F74-615E-444f-B900-ACCBE3F4EF98");
        public String DisplayName => "Brimeto Mock Gnss";
        public String Version => "2019.0.58.18941";
        public String Copyright => "Copyright (c) 2019, Brimeto Inc.";
        public String LicenseName => "BrimetoMockGnss";
    }
}
