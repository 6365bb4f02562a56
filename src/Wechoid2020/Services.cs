/*
 * Gathers host facts and turns a key/value dictionary into diagnostic output: a query URL, a
 * sorted text listing, or an HTML report built from an embedded template. The report groups keys
 * by the text before their first underscore. It inlines a PNG screenshot, such as one written by
 * capture_snapshot, as a base64 data URI. is_dev_mode, driven by the STR_SANDBOX_DIR environment
 * variable, switches the URL base to a test server.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml;
using Wechoid2020.Properties;

namespace Wechoid2020
{
    public static class Services
    {
        public enum Host_Type
        {
            Host_Server,
            Host_Workstation,
            Host_Unknown
        }

        /// <summary>
        /// Any non-empty value counts as dev mode; an unset or empty variable does not.
        /// </summary>
        public static bool is_dev_mode()
        {
            return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("STR_SANDBOX_DIR"));
        }

        public static Host_Type get_host()
        {
            using (var searcher =
                new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
            {
                using (var moc = searcher.Get())
                {
                    // Exactly one operating-system instance is expected; zero or several give
                    // Host_Unknown.
                    if (moc.Count != 1)
                    {
                        return Host_Type.Host_Unknown;
                    }

                    foreach (var mo in moc.OfType<ManagementObject>())
                    {
                        // ProductType 1 maps to workstation and 2 or 3 to server, and the method
                        // returns inside the first iteration.
                        switch ((uint) mo.GetPropertyValue("ProductType"))
                        {
                            case 1:
                                return Host_Type.Host_Workstation;
                            case 2:
                                return Host_Type.Host_Server;
                            case 3:
                                return Host_Type.Host_Server;
                            default: return Host_Type.Host_Unknown;
                        }
                    }
                }
            }

            return Host_Type.Host_Unknown;
        }

        public static bool is_email_valid(string email)
        {
            const string emailChar = @"[-a-zA-Z0-9!#$%&'*+\/=?^_`{|}~]";
            const string domainChar = @"[-a-zA-Z0-9]";
            var regex = new Regex(
                "^" + emailChar + "+(\\." + emailChar + "+)*@(" + domainChar + "{1,63}\\.)+" +
                domainChar + "{2,63}$"
            );

            return regex.IsMatch(email);
        }

        public static void capture_snapshot(Rectangle bounds, string png_file)
        {
            // Shrinks the area by 10 pixels per side: 800x600 bounds give a 780x580 image copied
            // from Left+10, Top+10. Bounds 20 pixels wide or narrower leave a non-positive size,
            // which Bitmap rejects.
            bounds.Inflate(-10, -10);
            using (var bitmap = new Bitmap(bounds.Width, bounds.Height))
            {
                using (var graphic = Graphics.FromImage(bitmap))
                {
                    graphic.CopyFromScreen(new Point(bounds.Left, bounds.Top), Point.Empty, bounds.Size);
                    bitmap.Save(png_file, ImageFormat.Png);
                }
            }
        }

        public static string to_url_http(Dictionary<string, string> infos)
        {
            var base_url = @"http://www.vendor-site.example/appls";
            if (is_dev_mode())
            {
                base_url = @"http://test-server.dmz.vendor-site.example/test/appls";
            }

            // Every pair, the first included, gets a leading '&', so the query begins "?&". Values
            // are URL-encoded, but keys are appended as given.
            var sb = new System.Text.StringBuilder();
            foreach (var pair in infos)
            {
                sb.Append("&" + pair.Key + "=" + WebUtility.UrlEncode(pair.Value));
            }

            return string.Format("{0}/{1}?{2}", base_url, "on_wechoid.php", sb.ToString());
        }

        public static string to_mail_content(Dictionary<string, string> infos)
        {
            var lines = new List<string>();
            var sb = new System.Text.StringBuilder();
            foreach (var pair in infos)
            {
                lines.Add(pair.Key + " : [" + pair.Value + "]");
            }

            // Whole "key : [value]" lines are sorted, which orders the output mainly by key.
            lines.Sort();
            foreach (var line in lines)
            {
                sb.Append(line + Environment.NewLine);
            }

            return sb.ToString();
        }

        /*
         * name_[group]_[local]
         */
        private static string to_html(Dictionary<string, string> infos)
        {
            // A key with no underscore makes IndexOf return -1 and Substring throw. Keys and
            // groups are sorted, so os_name, os_build and net_ip produce a net header row, its key
            // row, then an os header row with os_build before os_name.
            var grp_and_keys = new List<string>();
            var grps = new List<string>();
            foreach (var pair in infos)
            {
                grp_and_keys.Add(pair.Key);
                var grp = pair.Key.Substring(0, pair.Key.IndexOf("_"));
                if (!grps.Contains(grp))
                {
                    grps.Add(grp);
                }
            }

            grp_and_keys.Sort();
            grps.Sort();
            // Building through XmlDocument with InnerText escapes markup characters in keys and
            // values.
            var doc = new XmlDocument();
            doc.LoadXml("<div></div>");

            var table = doc.CreateElement("table");
            doc.DocumentElement.AppendChild(table);
            table.SetAttribute("class", "infos");
            foreach (var grp in grps)
            {
                var tr_group = doc.CreateElement("tr");
                table.AppendChild(tr_group);
                var td_group = doc.CreateElement("td");
                tr_group.AppendChild(td_group);
                td_group.SetAttribute("class", "group group_" + grp);
                td_group.SetAttribute("colspan", "2");
                td_group.InnerText = grp;

                foreach (var key in grp_and_keys)
                {
                    // Matching on the group plus an underscore keeps group os from taking keys of
                    // group osx.
                    if (key.IndexOf(grp + "_") == 0)
                    {
                        var tr_label = doc.CreateElement("tr");
                        table.AppendChild(tr_label);

                        var td_key = doc.CreateElement("td");
                        tr_label.AppendChild(td_key);
                        td_key.SetAttribute("class", "prompt");
                        td_key.InnerText = key;
                        var td_value = doc.CreateElement("td");
                        tr_label.AppendChild(td_value);

                        td_value.InnerText = infos[key];
                    }
                }
            }

            return doc.InnerXml;
        }

        private static string to_html(string snapshot)
        {
            // Reloads the PNG named by snapshot and inlines it as a base64 data URI, so the report
            // needs no separate image file.
            var doc = new XmlDocument();
            doc.LoadXml("<div></div>");
            doc.DocumentElement.SetAttribute("class", "screenshot");
            var image = doc.CreateElement("img");
            doc.DocumentElement.AppendChild(image);
            image.SetAttribute("alt", "Screenshot");

            using (var ms = new MemoryStream())
            {
                using (Image img = new Bitmap(snapshot))
                {
                    img.Save(ms, ImageFormat.Png);
                    image.SetAttribute("src", "data:image/png;base64," + Convert.ToBase64String(ms.ToArray()));
                }
            }


            return doc.InnerXml;
        }


        public static void save_to_html_file(Dictionary<string, string> infos, string snapshot,
            string html_file)
        {
            // StringBuilder.Replace substitutes every occurrence of each placeholder, and the
            // result overwrites html_file.
            string HTML_INFO = "@@INFOS@@";
            string HTML_SNAPSHOT = "@@SCREENSHOT@@";

            var template = new System.Text.StringBuilder(Resources.template);
            template.Replace(HTML_INFO, to_html(infos));
            template.Replace(HTML_SNAPSHOT, to_html(snapshot));

            File.WriteAllText(html_file, template.ToString());
        }

        public static string get_label_date()
        {
            // Local date as a four-digit year, two-digit month and two-digit day joined by
            // hyphens.
            return DateTime.Today.ToString("yyyy-MM-dd");
        }
    }
}
