/*
 * Edits a set of saved map places that is held as one comma-separated string. The caller sets
 * JumpPlaces before showing the form, and Form_Load splits it into the m_places table keyed by
 * place name. The buttons rename, delete or replace entries in that table. The close button writes
 * the table back to JumpPlaces and returns DialogResult.OK. Each place is a four-string array of
 * name, X, Y and scale, and the home-position entry stays in the table but is left out of the list
 * box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
    public partial class JumpPlaceSetupForm : Form
    {
        /// <summary>
        /// Flat list of places with four fields each (name, X, Y, scale), so "A,1,2,3,B,4,5,6"
        /// holds two places. Form_Load reads it and the close button rewrites it.
        /// </summary>
        public string JumpPlaces = "";

        /// <summary>
        /// Maps a place name to its four-field string array. Because this is a Hashtable, list and
        /// output order follow its enumeration, not the input order.
        /// </summary>
        private Hashtable m_places = new Hashtable();

        public JumpPlaceSetupForm()
        {
            InitializeComponent();

            // Replaces the designer's Japanese captions when the UI language is not Japanese.
            if (GIS.IsLangJp == false)
            {
                this.Text = "Organize registered views";
                label1.Text     = "Home view";
                label2.Text     = "List of registered views";
                buttonUpdateHomePosition.Text    = "Change current view to Home view";
                buttonRenamePlace.Text      = "Edit names";
                buttonDeletePlace.Text      = "Delete";
                buttonOK.Text               = "Close";
            }
        }

        private void Form_Load(object sender, EventArgs e)
        {
            if (JumpPlaces != null && JumpPlaces != "")
            {
                string[] places = JumpPlaces.Split(',');
                // Integer division drops a trailing group of fewer than four fields. A name seen
                // twice keeps the later group.
                for (int ii = 0; ii < places.Length / 4; ii++)
                {
                    string[] place = new string[]{ places[4 * ii], places[4 * ii + 1], places[4 * ii + 2], places[4 * ii + 3] };
                    if (m_places.Contains(place[0]))
                        m_places[place[0]] = place;
                    else
                        m_places.Add(place[0], place);
                }
            }
            UpdateForm();
        }

        private void UpdateForm()
        {
            listBox.Items.Clear();
            System.Collections.IDictionaryEnumerator eunm = m_places.GetEnumerator();
            while (eunm.MoveNext())
            {
                string place = (string)eunm.Key;
                // Both language variants of the home key are hidden, so that entry cannot be
                // renamed or deleted from this list.
                if (place != "初期表示位置" && place != "Home Position")
                    listBox.Items.Add(place);
            }

            // The list is rebuilt with no selection, so the buttons that need a selected item
            // start disabled.
            buttonRenamePlace.Enabled = buttonDeletePlace.Enabled = false;
        }

        private void control_Changed(object sender, EventArgs e)
        {
            UpdateForm();
        }
        private void buttonOK_Click(object sender, EventArgs e)
        {
            string key = "";
            System.Collections.IDictionaryEnumerator eunm = m_places.GetEnumerator();
            while (eunm.MoveNext())
            {
                string[] place = (string[])eunm.Value;
                // Fields are written back in the same name,X,Y,scale order that Form_Load reads.
                // With no places, JumpPlaces becomes empty.
                string val = string.Format("{0},{1},{2},{3}", place[0], place[1], place[2], place[3]);
                key = key + (key == "" ? "" : ",") + val;
            }
            JumpPlaces = key;

            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonUpdateHomePosition_Click(object sender, EventArgs e)
        {
            MapView map = MapView.ActiveMapView;
            string key = GIS.IsLangJp ? "初期表示位置" : "Home Position";
            // Invariant culture keeps a period as the decimal point, so no locale comma can split
            // a number into extra fields.
            string[] place = { key, map.ViewArea.X.ToString(CultureInfo.InvariantCulture), map.ViewArea.Y.ToString(CultureInfo.InvariantCulture), map.ViewArea.Scale.ToString(CultureInfo.InvariantCulture) };
            if (m_places.Contains(place[0]))
                m_places[place[0]] = place;
            else
                m_places.Add(place[0], place);
        }

        private void buttonRenamePlace_Click(object sender, EventArgs e)
        {
            RegistJumpPlaceForm dlg = new RegistJumpPlaceForm();
            dlg.PlaceName = listBox.SelectedItem.ToString();
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                string[] place = (string[])m_places[listBox.SelectedItem.ToString()];
                m_places.Remove(place[0]);
                // Commas in the new name become spaces so the name stays one field. The old key is
                // removed first, and if the new name already exists, that other place is
                // overwritten by this one.
                place[0] = dlg.PlaceName.Replace(",", " ");
                if (m_places.Contains(place[0]))
                    m_places[place[0]] = place;
                else
                    m_places.Add(place[0], place);

                // The item is replaced in place instead of calling UpdateForm, which keeps the
                // current selection and the buttons enabled.
                listBox.Items[listBox.SelectedIndex] = place[0];
            }
            dlg.Dispose();
        }
        private void buttonDeletePlace_Click(object sender, EventArgs e)
        {
            m_places.Remove(listBox.SelectedItem.ToString());
            UpdateForm();
        }

        private void listBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Rename and delete are enabled only while an item is selected, because both read
            // listBox.SelectedItem.
            buttonRenamePlace.Enabled = buttonDeletePlace.Enabled = listBox.SelectedItems.Count > 0;

        }
    }
}
