/*
 * Drives MainForm through its internal members, with machine values read for real, the report file
 * chosen without a dialog, and the upload sent to a local vendor-site process through http_proxy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace Wechoid2020.Tests
{
    public class MainFormTests
    {
        private static MainForm create_form()
        {
            // A product type of 2 makes get_host report Host_Server, which the first test expects
            // in the text box.
            Environment.SetEnvironmentVariable("WMI_PRODUCT_TYPE", "2");
            var form = new MainForm();
            // Any message that run reports fails the test instead of waiting on a message box.
            form.show = text => { throw new Xunit.Sdk.XunitException(text); };
            return form;
        }

        [Fact]
        public void shows_the_machine_values_lock_code_and_host_type()
        {
            using (var form = create_form())
            {
                foreach (Lserv.Lock_Criteria_Type criteria in Enum.GetValues(typeof(Lserv.Lock_Criteria_Type)))
                {
                    Assert.Equal(Lserv.to_string_machine_value(criteria), form.infos["machine_" + criteria]);
                }

                Assert.Matches("^[0-9A-F]{8}$", form.infos["lock_code"]);
                Assert.Contains("host_type : [Host_Server]", form.infos_box.Text);
            }
        }

        [Fact]
        public void email_picture_follows_the_address()
        {
            using (var form = create_form())
            {
                form.email_box.Text = "jane.doe@example.com";
                Assert.Same(form.valid_image, form.email_picture.Image);
                form.email_box.Text = "jane.doe@";
                Assert.Same(form.invalid_image, form.email_picture.Image);
            }
        }

        [Fact]
        public void saves_a_report_of_the_infos_and_the_window()
        {
            var html_file = Path.GetTempFileName();
            using (var form = create_form())
            {
                // Shown so the window has on-screen bounds for the snapshot that the report embeds
                // as a base64 PNG data URI.
                form.Show();
                form.save_report(() => html_file);
            }

            var html = File.ReadAllText(html_file);
            Assert.Contains("<td class=\"group group_machine\" colspan=\"2\">machine</td>", html);
            Assert.Contains("<td class=\"prompt\">machine_Field_Hostname</td><td>" + Dns.GetHostName() + "</td>", html);
            Assert.Contains("<img alt=\"Screenshot\" src=\"data:image/png;base64,iVBOR", html);
        }

        [Fact]
        public void mail_url_holds_the_address_and_the_escaped_infos()
        {
            using (var form = create_form())
            {
                form.email_box.Text = "jane.doe@example.com";
                var url = form.mail_url();
                Assert.StartsWith("mailto:jane.doe%40example.com?subject=", url);
                Assert.EndsWith("&body=" + Uri.EscapeDataString(Services.to_mail_content(form.infos)), url);
            }
        }

        [Fact]
        public void uploads_to_the_vendor_page_and_reports_a_failure()
        {
            // Binding to port 0 picks a free port, which is then released for the vendor-site
            // process to take.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            // Routes WebClient's request through the local site as a proxy, so the vendor URL
            // reaches it.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
            var start = new ProcessStartInfo("mono", "vendor-site.exe " + port)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var form = create_form())
            using (var vendor_site = Process.Start(start))
            {
                // The first line is the listening message, so reading it waits until the site
                // accepts requests.
                vendor_site.StandardOutput.ReadLine();
                string reply = null;
                form.show = text => { reply = text; return DialogResult.OK; };
                form.email_box.Text = "jane.doe@example.com";
                form.upload();
                // Each info becomes one query pair, so the site's count equals infos.Count.
                Assert.Equal("received " + form.infos.Count + " infos from jane.doe@example.com", reply);
                var pairs = new List<string>();
                // The site prints one key=value line per pair it received.
                while (pairs.Count < form.infos.Count)
                {
                    pairs.Add(vendor_site.StandardOutput.ReadLine());
                }

                Assert.Contains("lock_code=" + form.infos["lock_code"], pairs);

                // With the site gone the request fails, and run reports it through show with the
                // failed prefix.
                vendor_site.Kill();
                vendor_site.WaitForExit();
                form.upload();
                Assert.StartsWith("Upload failed: ", reply);
            }
        }

        [Fact]
        public void logger_hides_debug_at_its_default_level()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // Console output is captured to check that the default level drops Debug and prefixes
            // Error lines with ERROR.
            Console.SetOut(output);
            var logger = new Logger("test");
            logger.Debug("hidden");
            logger.Info("shown");
            logger.Error("failed");
            // Restored before asserting, so a failure does not leave Console.Out redirected.
            Console.SetOut(console);
            Assert.Equal("test : shown" + Environment.NewLine + "test : ERROR failed" + Environment.NewLine,
                output.ToString());
        }
    }
}
