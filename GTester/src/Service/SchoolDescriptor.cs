/*
 * Holds a school's code, name and region. Groups asks the TestService for the groups matching
 * SchoolCode on every read, so the result is never cached here.
 */
using System.Collections.Generic;

namespace GTester.Service
{
    public class SchoolDescriptor
    {
        TestService testService;

        public SchoolDescriptor(TestService testService)
        {
            this.testService = testService;
        }

        public string SchoolCode { set; get; }

        public string SchoolName { set; get; }

        public string SchoolRegion { set; get; }

        public List<GroupDescriptor> Groups
        {
            get 
            {
                // Without a service, Groups yields null rather than an empty list.
                if (testService == null) return null;
                return testService.GetGroupsBySchool(SchoolCode);
            }
        }
    }
}
