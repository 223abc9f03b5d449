/*
 * A Windows Forms client for a lottery HTTP service, where buttons list, create, delete and update
 * tickets. Each handler opens its own HttpClient on the same base address, builds a relative path,
 * and gets an exception if the status is not successful. Delete and update only work on entries
 * that the get handler has loaded.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Http;

namespace ClientApp
{
public class Form1 : Form
{
private IContainer components;
private Button btnGetMyTickets;
private ListBox lstMyTickets;
private Label label1;
private Label label2;
private TextBox txtName;
private TextBox txtSurname;
private Button btnCreateTicket;
private Button btnDeleteTicket;
private Button btnUpdateTicket;

public Form1()
{
InitializeComponent();
}

private void btnGetMyTickets_Click(object sender, EventArgs e)
{

using (var client = new HttpClient("http://localhost:16088/LotteryService/"))
{
string path = string.Format("Lottery/{0}/{1}", txtName.Text, txtSurname.Text);
var response = client.Get(path);
response.EnsureStatusIsSuccessful();
var document = response.Content.ReadAsXElement();

lstMyTickets.Items.Clear();

// Each child element of the response root becomes one list entry, shown as its Value, which joins
// all its descendant text.
var ticketsInfo = document.Elements().Select(node => node.Value);
foreach(var info in ticketsInfo)
{
lstMyTickets.Items.Add(info);
}
}
}

private void btnCreateTicket_Click(object sender, EventArgs e)
{
using (var client = new HttpClient("http://localhost:16088/LotteryService/"))
{
string path = string.Format("Lottery/Create/{0}/{1}", txtName.Text, txtSurname.Text);
var response = client.Post(path, HttpContent.CreateEmpty());
response.EnsureStatusIsSuccessful();
var document = response.Content.ReadAsXElement();
MessageBox.Show(document.ToString());
}

}

private void btnDeleteTicket_Click(object sender, EventArgs e)
{
if (lstMyTickets.SelectedItem != null)
{
// The first 36 characters of the selected entry are taken as the ticket id; a shorter entry makes
// Substring throw.
string deleteID = lstMyTickets.SelectedItem.ToString().Substring(0, 36);
using (var client = new HttpClient("http://localhost:16088/LotteryService/"))
{
string path = string.Format("Lottery/Delete/{0}", deleteID);
var response = client.Delete(path);
response.EnsureStatusIsSuccessful();
}

}
}

private void btnUpdateTicket_Click(object sender, EventArgs e)
{
if (lstMyTickets.SelectedItem != null)
{
string updateID = lstMyTickets.SelectedItem.ToString().Substring(0, 36);
using (var client = new HttpClient("http://localhost:16088/LotteryService/"))
{
string path = string.Format("Lottery/Update/{0}", updateID);
var response = client.Put(path, HttpContent.CreateEmpty());
response.EnsureStatusIsSuccessful();
// The response body is shown as raw text, not parsed as XML.
MessageBox.Show(response.Content.ReadAsString());
}

}

}

protected override void Dispose(bool disposing)
{
// components is never assigned in InitializeComponent, so the null check is what keeps this call
// from failing.
if (disposing && components != null)
{
components.Dispose();
}
base.Dispose(disposing);
}

private void InitializeComponent()
{
this.btnGetMyTickets = new Button();
this.lstMyTickets = new ListBox();
this.label1 = new Label();
this.label2 = new Label();
this.txtName = new TextBox();
this.txtSurname = new TextBox();
this.btnCreateTicket = new Button();
this.btnDeleteTicket = new Button();
this.btnUpdateTicket = new Button();
this.SuspendLayout();

this.btnGetMyTickets.Location = new Point(13, 13);
this.btnGetMyTickets.Name = "btnGetMyTickets";
this.btnGetMyTickets.Size = new Size(127, 35);
this.btnGetMyTickets.TabIndex = 0;
this.btnGetMyTickets.Text = "Get My Tickets";
this.btnGetMyTickets.UseVisualStyleBackColor = true;
this.btnGetMyTickets.Click += new EventHandler(this.btnGetMyTickets_Click);

this.lstMyTickets.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(162)));
this.lstMyTickets.FormattingEnabled = true;
this.lstMyTickets.Location = new Point(13, 54);
this.lstMyTickets.Name = "lstMyTickets";
this.lstMyTickets.Size = new Size(479, 95);
this.lstMyTickets.TabIndex = 1;

this.label1.AutoSize = true;
this.label1.Location = new Point(13, 162);
this.label1.Name = "label1";
this.label1.Size = new Size(35, 13);
this.label1.TabIndex = 2;
this.label1.Text = "Name";

this.label2.AutoSize = true;
this.label2.Location = new Point(13, 192);
this.label2.Name = "label2";
this.label2.Size = new Size(49, 13);
this.label2.TabIndex = 3;
this.label2.Text = "Surname";

this.txtName.Location = new Point(69, 155);
this.txtName.Name = "txtName";
this.txtName.Size = new Size(180, 20);
this.txtName.TabIndex = 4;

this.txtSurname.Location = new Point(69, 184);
this.txtSurname.Name = "txtSurname";
this.txtSurname.Size = new Size(180, 20);
this.txtSurname.TabIndex = 5;

this.btnCreateTicket.Location = new Point(255, 155);
this.btnCreateTicket.Name = "btnCreateTicket";
this.btnCreateTicket.Size = new Size(75, 50);
this.btnCreateTicket.TabIndex = 6;
this.btnCreateTicket.Text = "Create Ticket";
this.btnCreateTicket.UseVisualStyleBackColor = true;
this.btnCreateTicket.Click += new EventHandler(this.btnCreateTicket_Click);

this.btnDeleteTicket.Location = new Point(336, 155);
this.btnDeleteTicket.Name = "btnDeleteTicket";
this.btnDeleteTicket.Size = new Size(75, 50);
this.btnDeleteTicket.TabIndex = 6;
this.btnDeleteTicket.Text = "Delete Ticket";
this.btnDeleteTicket.UseVisualStyleBackColor = true;
this.btnDeleteTicket.Click += new EventHandler(this.btnDeleteTicket_Click);

this.btnUpdateTicket.Location = new Point(417, 155);
this.btnUpdateTicket.Name = "btnUpdateTicket";
this.btnUpdateTicket.Size = new Size(75, 50);
this.btnUpdateTicket.TabIndex = 6;
this.btnUpdateTicket.Text = "Update Ticket";
this.btnUpdateTicket.UseVisualStyleBackColor = true;
this.btnUpdateTicket.Click += new EventHandler(this.btnUpdateTicket_Click);

this.AutoScaleDimensions = new SizeF(6F, 13F);
this.AutoScaleMode = AutoScaleMode.Font;
this.ClientSize = new Size(504, 222);
this.Controls.Add(this.btnUpdateTicket);
this.Controls.Add(this.btnDeleteTicket);
this.Controls.Add(this.btnCreateTicket);
this.Controls.Add(this.txtSurname);
this.Controls.Add(this.txtName);
this.Controls.Add(this.label2);
this.Controls.Add(this.label1);
this.Controls.Add(this.lstMyTickets);
this.Controls.Add(this.btnGetMyTickets);
this.Name = "Form1";
this.Text = "Lottery Client App";
this.ResumeLayout(false);
this.PerformLayout();
}
}
}
