/*
 * Checks e-mail validation, the upload URL and the host type; parallel runs are turned off because
 * these tests and MainFormTests set process-wide environment variables.
 */
using System;
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wechoid2020.Tests
{
    public class ServicesTests
    {
        [Fact]
        public void email_needs_a_name_and_a_domain()
        {
            Assert.True(Services.is_email_valid("jane.doe@example.com"));
            Assert.False(Services.is_email_valid("jane.doe@"));
            Assert.False(Services.is_email_valid(""));
            // Run on a task with a five-second wait, so a validation that hangs on a long domain
            // fails the test instead of blocking the run.
            var typo = System.Threading.Tasks.Task.Run(() => Services.is_email_valid("jane@internationalbusiness.com,"));
            Assert.True(typo.Wait(TimeSpan.FromSeconds(5)), "checking a long domain hangs");
            Assert.False(typo.Result);
        }

        [Fact]
        public void url_names_the_test_server_only_in_dev_mode()
        {
            var infos = new Dictionary<string, string> { { "user_email", "a b@c.de" } };
            // The query starts with ? then &, and the value is form-encoded: space as +, @ as %40.
            Assert.Equal("http://www.vendor-site.example/appls/on_wechoid.php?&user_email=a+b%40c.de",
                Services.to_url_http(infos));
            Environment.SetEnvironmentVariable("STR_SANDBOX_DIR", "sandbox");
            Assert.StartsWith("http://test-server.dmz.vendor-site.example/test/appls/", Services.to_url_http(infos));
            // Unset again so later tests build the production URL.
            Environment.SetEnvironmentVariable("STR_SANDBOX_DIR", null);
        }

        [Theory]
        [InlineData("1", Services.Host_Type.Host_Workstation)]
        [InlineData("2", Services.Host_Type.Host_Server)]
        [InlineData("3", Services.Host_Type.Host_Server)]
        [InlineData("7", Services.Host_Type.Host_Unknown)]
        [InlineData(null, Services.Host_Type.Host_Unknown)]
        public void host_type_follows_the_product_type(string product_type, Services.Host_Type host_type)
        {
            // Null unsets the variable, so the searcher finds no object and the host is unknown,
            // as for a product type of 7.
            Environment.SetEnvironmentVariable("WMI_PRODUCT_TYPE", product_type);
            Assert.Equal(host_type, Services.get_host());
        }
    }
}
