using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace HATL.TaxStar.Control.UIControls
{
    /// <summary>
    /// A label whose Value mirrors Text. StarMark puts a red star before the text to mark a
    /// required field.
    /// </summary>
    public class Label : System.Windows.Forms.Label
    {
        private bool starMark;

        [DefaultValue(false)]
        public bool StarMark
        {
            get { return starMark; }
            set { starMark = value; Invalidate(); }
        }

        public string Value
        {
            get { return Text; }
            set { Text = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (starMark)
                e.Graphics.DrawString("*", Font, Brushes.Red, 0, 0);
        }
    }

    /// <summary>
    /// A flat button whose Value mirrors Text. It draws its own face, so the text shows however
    /// low the button is.
    /// </summary>
    public class Button : System.Windows.Forms.Button
    {
        public string Value
        {
            get { return Text; }
            set { Text = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText, ButtonBorderStyle.Solid);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }

    /// <summary>
    /// A drop-down list that takes no typed input. SelectedValue is the text of the selected
    /// item's value, SelectedText the shown text of the selected item; Value mirrors
    /// SelectedValue. With DrawMode OwnerDrawFixed it draws its own items.
    /// </summary>
    public class ComboBoxNotInput : ComboBox
    {
        public new string SelectedValue
        {
            get
            {
                if (SelectedIndex < 0 || ValueMember == "")
                    return "";
                object value = base.SelectedValue;
                return value == null ? "" : value.ToString();
            }
            set
            {
                if (DataSource != null && ValueMember != "")
                    base.SelectedValue = value;
            }
        }

        public new string SelectedText
        {
            get { return SelectedIndex < 0 ? "" : GetItemText(SelectedItem); }
        }

        public string Value
        {
            get { return SelectedValue; }
            set { SelectedValue = value; }
        }

        /// <summary>
        /// While a data source is bound but its ValueMember is not set yet, the selection has no
        /// value: the change is raised once ValueMember is set.
        /// </summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if (DataSource == null || ValueMember != "")
                base.OnSelectedIndexChanged(e);
        }

        protected override void OnValueMemberChanged(EventArgs e)
        {
            base.OnValueMemberChanged(e);
            if (SelectedIndex >= 0)
                base.OnSelectedIndexChanged(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
            {
                Color color = (e.State & DrawItemState.Selected) != 0 ? SystemColors.HighlightText : ForeColor;
                TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), Font, e.Bounds, color, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }
}
