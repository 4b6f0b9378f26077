using System;
using System.Windows.Forms;
using System.Drawing;

namespace Welteria.LandaTor.Controls
{
  internal partial class CheckableImage : UserControl
  {
    public event EventHandler CheckedChanged;

    public CheckableImage()
    {
      InitializeComponent();

      checkBox.CheckedChanged += new EventHandler(checkBox_CheckedChanged);
      pictureBox.Click += new EventHandler(pictureBox_Click);
    }

    /// <summary>
    /// Clicking the picture toggles the check box, so CheckedChanged is raised through the check
    /// box handler rather than from here.
    /// </summary>
    void pictureBox_Click(object sender, EventArgs e)
    {
      Checked = !Checked;
    }

    void checkBox_CheckedChanged(object sender, EventArgs e)
    {
      OnCheckedChanged();
    }

    protected virtual void OnCheckedChanged()
    {
      if (CheckedChanged != null)
        CheckedChanged(this, EventArgs.Empty);
    }

    public void ShowImage(Bitmap image, string caption)
    {
      checkBox.Text = caption;
      // The tile keeps its own copy: the camera view releases the sample that the image came from
      // when it shows the next one.
      pictureBox.Image = image != null ? new Bitmap(image) : null;
    }

    /// <summary>
    /// The check box holds the state; setting the same value again raises no CheckedChanged.
    /// </summary>
    public bool Checked
    {
      get { return checkBox.Checked; }
      set { checkBox.Checked = value; }
    }
  }
}
