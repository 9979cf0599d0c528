using System.Collections.Generic;

namespace GTester.Service
{
    /// <summary>
    /// A category of tests; its tests are filled by TestService.HashTests.
    /// </summary>
    public class TestSetDescriptor
    {
        public TestSetDescriptor()
        {
            Tests = new List<TestDescriptor>();
        }

        public int SetId { get; set; }
        public string Name { get; set; }
        public List<TestDescriptor> Tests { get; private set; }
    }
}
