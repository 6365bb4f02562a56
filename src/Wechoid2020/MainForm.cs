/*
 * Gathers this machine's licensing identification into infos and lets the user add an e-mail
 * address and send the result. The constructor lays out the window, fills infos through
 * read_infos, then calls on_email_changed, which keeps user_email, the validity icon and the text
 * box in step with the e-mail box. Each toolbar action goes through run, which logs it and reports
 * any exception through show.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Wechoid2020.Properties;

namespace Wechoid2020
{
    public class MainForm : Form
    {
        private static readonly Logger logger = new Logger("Wechoid2020");
        /// <summary>
        /// This one dictionary feeds the text box, the mailto body, the HTML report and the upload
        /// URL; its keys include machine_ plus each criterion name, and user_email.
        /// </summary>
        internal readonly Dictionary<string, string> infos = new Dictionary<string, string>();
        internal readonly Image valid_image = Resources.check_16;
        internal readonly Image invalid_image = Resources.bullet_ball_red_16;
        internal readonly TextBox infos_box = new TextBox();
        internal readonly TextBox email_box = new TextBox();
        internal readonly PictureBox email_picture = new PictureBox();
        /// <summary>
        /// Every user-facing message goes through this delegate, so tests can swap it to throw or
        /// to record the text.
        /// </summary>
        internal Func<string, DialogResult> show = text => MessageBox.Show(text, "Wechoid 2020");

        public MainForm()
        {
            Icon = Resources.wechoid2;
            Text = "Wechoid 2020 (" + VersionInfo.SvnVersion + ")";
            Size = new Size(640, 480);

            infos_box.Multiline = true;
            infos_box.ReadOnly = true;
            infos_box.ScrollBars = ScrollBars.Vertical;
            // Added before the panel and the toolbar: WinForms docks the last-added control first,
            // so this Fill control takes the space those two leave at the top.
            infos_box.Dock = DockStyle.Fill;
            Controls.Add(infos_box);

            var email_panel = new Panel { Dock = DockStyle.Top, Height = 24 };
            email_box.Dock = DockStyle.Fill;
            email_box.TextChanged += (sender, args) => on_email_changed();
            email_panel.Controls.Add(email_box);
            email_picture.Size = new Size(16, 16);
            email_picture.Dock = DockStyle.Right;
            email_panel.Controls.Add(email_picture);
            email_panel.Controls.Add(new Label { Text = "E-mail:", Dock = DockStyle.Left, Width = 60 });
            Controls.Add(email_panel);

            var tools = new ToolStrip { ImageScalingSize = new Size(24, 24) };
            tools.Items.Add("Save report", Resources.folder_document_24, (sender, args) => save_report(ask_report_file));
            tools.Items.Add("Mail", Resources.mail_forward_24, (sender, args) => mail());
            tools.Items.Add("Upload", Resources.cloud_upload_24, (sender, args) => upload());
            Controls.Add(tools);

            run("Read infos", read_infos);
            // Run after read_infos so the first text already holds the machine values, an empty
            // user_email and the red icon.
            on_email_changed();
        }

        /// <summary>
        /// Failures are logged and shown as "&lt;action&gt; failed: &lt;message&gt;" but not
        /// rethrown, so the form stays usable.
        /// </summary>
        internal void run(string action, Action work)
        {
            logger.Info(action);
            try
            {
                work();
            }
            catch (Exception e)
            {
                logger.Error(action + " : " + e.Message);
                show(action + " failed: " + e.Message);
            }
        }

        private void read_infos()
        {
            Lserv.initialize();
            var lock_selector = 0u;
            // Every criterion's bit is ORed into one selector; the selector returned may hold
            // fewer bits, as LservTests shows for a criterion without a value.
            foreach (Lserv.Lock_Criteria_Type criteria in Enum.GetValues(typeof(Lserv.Lock_Criteria_Type)))
            {
                infos["machine_" + criteria] = Lserv.to_string_machine_value(criteria);
                lock_selector |= Lserv.to_vls(criteria);
            }

            uint lock_selector_out;
            string lock_code;
            Lserv.machine_id_to_lock_code(lock_selector, out lock_selector_out, out lock_code);
            infos["lock_code"] = lock_code;
            infos["lock_selector"] = Lserv.ulong_to_string(lock_selector_out);
            infos["host_virtual"] = Lserv.is_virtual_machine().ToString();
            infos["host_type"] = Services.get_host().ToString();
            infos["wechoid_version"] = VersionInfo.Descr;
            infos["report_date"] = Services.get_label_date();
        }

        private void on_email_changed()
        {
            infos["user_email"] = email_box.Text;
            email_picture.Image = Services.is_email_valid(email_box.Text) ? valid_image : invalid_image;
            infos_box.Text = Services.to_mail_content(infos);
        }

        internal void save_report(Func<string> choose_file)
        {
            run("Save report", () =>
            {
                // Captured before choose_file opens the save dialog, so the dialog is not in the
                // picture; the snapshot is deleted even when the user cancels.
                var snapshot = Path.Combine(Path.GetTempPath(), "wechoid_snapshot.png");
                Services.capture_snapshot(Bounds, snapshot);
                var html_file = choose_file();
                if (html_file != null)
                {
                    Services.save_to_html_file(infos, snapshot, html_file);
                }

                File.Delete(snapshot);
            });
        }

        private string ask_report_file()
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.FileName = "wechoid_" + Services.get_label_date() + ".html";
                dialog.Filter = "HTML (*.html)|*.html";
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : null;
            }
        }

        /// <summary>
        /// Each part is escaped with EscapeDataString, so the address keeps @ as %40 and the body's
        /// spaces and line breaks survive in the URL.
        /// </summary>
        internal string mail_url()
        {
            return "mailto:" + Uri.EscapeDataString(email_box.Text) +
                   "?subject=" + Uri.EscapeDataString("Wechoid 2020 " + Services.get_label_date()) +
                   "&body=" + Uri.EscapeDataString(Services.to_mail_content(infos));
        }

        internal void mail()
        {
            run("Mail", () => Process.Start(mail_url()));
        }

        internal void upload()
        {
            run("Upload", () =>
            {
                // The vendor page's reply text is shown as is; a network error is caught by run
                // and shown as "Upload failed: ...".
                using (var client = new WebClient())
                {
                    show(client.DownloadString(Services.to_url_http(infos)));
                }
            });
        }
    }
}
