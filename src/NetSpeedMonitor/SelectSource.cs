/*
 * Lists adapter names in a form and records which row the user confirms, so a caller can map that
 * row back to its adapter list by index. The OK button and a double-click on the list share one
 * handler, and that handler accepts only a selected row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NetSpeedMonitor
{
    public class SelectSource : Form
    {
        /// <summary>
        /// Row index into the list passed to the constructor, set only when a row is confirmed.
        /// </summary>
        public int selectIndex;
        private ListBox lstAdapters;
        private Button btnOk;
        public SelectSource(List<NetworkAdapter> adapters)
        {
            this.lstAdapters = new ListBox();
            this.btnOk = new Button();
            this.SuspendLayout();
            // lstAdapters
            this.lstAdapters.Dock = DockStyle.Fill;
            this.lstAdapters.Name = "lstAdapters";
            // Names are added in list order, so row i is adapters[i].
            this.lstAdapters.Items.AddRange(adapters.ConvertAll(adapter => adapter.name).ToArray());
            this.lstAdapters.DoubleClick += new EventHandler(this.btnOk_Click);
            // btnOk
            this.btnOk.Dock = DockStyle.Bottom;
            this.btnOk.Name = "btnOk";
            this.btnOk.Text = "确定";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // SelectSource
            this.AcceptButton = this.btnOk;
            this.ClientSize = new System.Drawing.Size(240, 160);
            this.Controls.Add(this.lstAdapters);
            this.Controls.Add(this.btnOk);
            this.Name = "SelectSource";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "选择要监测的网卡";
            this.ResumeLayout(false);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // With no row selected the click is ignored and the form stays open.
            if (lstAdapters.SelectedIndex < 0)
            {
                return;
            }
            selectIndex = lstAdapters.SelectedIndex;
            // Setting DialogResult closes the form when it is shown modally.
            DialogResult = DialogResult.OK;
        }
    }
}
