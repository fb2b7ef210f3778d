/*
 * A borderless picture viewer that shows one image in a panel, zooms it by fixed factors or to
 * fit, and lets the user scroll or drag the picture or drag the whole window. Each time the form
 * gains focus it rereads a config file, whose path comes from the registry or sits beside the
 * executable, and lays out the panel and scrollbars from it. Every zoom action resizes picMain and
 * then calls relocate, which resets the scrollbars and centres or pins the picture. mouse_offset
 * is shared by the form-drag and picture-drag handlers. noLoad makes the next focus gain after a
 * failed load skip reloading once.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace ImageViewer
{
	/// <summary>
	/// Summary description for FormMain.
	/// </summary>
    public partial class FormMain : System.Windows.Forms.Form
    {
        private MenuItem menuItem4;
        private MenuItem menuItem5;
        private MenuItem menuZoom;
        private MenuItem menuZoom100;
        private MenuItem menuZoom50;
        private MenuItem menuZoom25;
        private PictureBox picMain;
        private MenuItem menuZoom200;
        private MenuItem menuZoom400;
        private ToolBarButton toolBarButtonZoomIn;
        private ToolBarButton toolBarButtonZoomOut;
        private ContextMenu mainMenu;
        private ToolBar toolBar;
        private ImageList imageList;
        private MenuItem menuItemFit;
        private ToolBarButton sep1;
        private ToolBarButton sep0;
        private HScrollBar hScrollBar;
        private VScrollBar vScrollBar;
        private PictureBox picCorner;
        private OpenFileDialog openFileDialog;
        private ToolBarButton toolBarButtonFit;
        /// <summary>
        /// Negated press position from whichever MouseDown fired last; adding it to a later cursor
        /// position gives the movement since the press.
        /// </summary>
        private Point mouse_offset;
        /// <summary>
        /// Read from the fourth config line; it becomes the panel's top, and stays 0 if the config
        /// is never read.
        /// </summary>
        private int titleBarHeight;
        private string filename = string.Empty;
        private Label labelTitle;
        private MenuItem menuItemZin;
        private MenuItem menuItemZout;
        private MenuItem menuItemScroll;
        private MenuItem menuItem3;
        private ToolBarButton toolBarButtonMove;
        private ToolBarButton sep2;
        /// <summary>
        /// Set when loading fails; FormMain_GotFocus then skips one reload and clears the flag.
        /// </summary>
        private bool noLoad = false;
        private Panel panMain;

		public FormMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormMain));
            this.mainMenu = new System.Windows.Forms.ContextMenu();
            this.menuZoom = new System.Windows.Forms.MenuItem();
            this.menuZoom400 = new System.Windows.Forms.MenuItem();
            this.menuZoom200 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuZoom100 = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuZoom50 = new System.Windows.Forms.MenuItem();
            this.menuZoom25 = new System.Windows.Forms.MenuItem();
            this.menuItemZin = new System.Windows.Forms.MenuItem();
            this.menuItemZout = new System.Windows.Forms.MenuItem();
            this.menuItemFit = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItemScroll = new System.Windows.Forms.MenuItem();
            this.picMain = new System.Windows.Forms.PictureBox();
            this.toolBar = new System.Windows.Forms.ToolBar();
            this.sep0 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonZoomIn = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonZoomOut = new System.Windows.Forms.ToolBarButton();
            this.sep1 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonFit = new System.Windows.Forms.ToolBarButton();
            this.sep2 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonMove = new System.Windows.Forms.ToolBarButton();
            this.imageList = new System.Windows.Forms.ImageList();
            this.hScrollBar = new System.Windows.Forms.HScrollBar();
            this.vScrollBar = new System.Windows.Forms.VScrollBar();
            this.picCorner = new System.Windows.Forms.PictureBox();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.panMain = new System.Windows.Forms.Panel();
            this.labelTitle = new System.Windows.Forms.Label();
            this.mainMenu.MenuItems.Add(this.menuZoom);
            this.mainMenu.MenuItems.Add(this.menuItemZin);
            this.mainMenu.MenuItems.Add(this.menuItemZout);
            this.mainMenu.MenuItems.Add(this.menuItemFit);
            this.mainMenu.MenuItems.Add(this.menuItem3);
            this.mainMenu.MenuItems.Add(this.menuItemScroll);
            this.menuZoom.MenuItems.Add(this.menuZoom400);
            this.menuZoom.MenuItems.Add(this.menuZoom200);
            this.menuZoom.MenuItems.Add(this.menuItem4);
            this.menuZoom.MenuItems.Add(this.menuZoom100);
            this.menuZoom.MenuItems.Add(this.menuItem5);
            this.menuZoom.MenuItems.Add(this.menuZoom50);
            this.menuZoom.MenuItems.Add(this.menuZoom25);
            this.menuZoom.Text = "Zoom";
            this.menuZoom400.Text = "400%";
            this.menuZoom400.Click += new System.EventHandler(this.menuZoom400_Click);
            this.menuZoom200.Text = "200%";
            this.menuZoom200.Click += new System.EventHandler(this.menuZoom200_Click);
            this.menuItem4.Text = "-";
            this.menuZoom100.Text = "100%";
            this.menuZoom100.Click += new System.EventHandler(this.menuZoom100_Click);
            this.menuItem5.Text = "-";
            this.menuZoom50.Text = "50%";
            this.menuZoom50.Click += new System.EventHandler(this.menuZoom50_Click);
            this.menuZoom25.Text = "25%";
            this.menuZoom25.Click += new System.EventHandler(this.menuZoom25_Click);
            this.menuItemZin.Text = "Zoom in";
            this.menuItemZin.Click += new System.EventHandler(this.menuItemZin_Click);
            this.menuItemZout.Text = "Zoom out";
            this.menuItemZout.Click += new System.EventHandler(this.menuItemZout_Click);
            this.menuItemFit.Text = "Fit to Window";
            this.menuItemFit.Click += new System.EventHandler(this.menuItemFit_Click);
            this.menuItem3.Text = "-";
            this.menuItemScroll.Text = "Scrollbar";
            this.menuItemScroll.Click += new System.EventHandler(this.menuItemScroll_Click);
            this.picMain.Size = new System.Drawing.Size(200, 256);
            this.picMain.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picMain.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picMain_MouseMove);
            this.picMain.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picMain_MouseDown);
            this.toolBar.Buttons.Add(this.sep0);
            this.toolBar.Buttons.Add(this.toolBarButtonZoomIn);
            this.toolBar.Buttons.Add(this.toolBarButtonZoomOut);
            this.toolBar.Buttons.Add(this.sep1);
            this.toolBar.Buttons.Add(this.toolBarButtonFit);
            this.toolBar.Buttons.Add(this.sep2);
            this.toolBar.Buttons.Add(this.toolBarButtonMove);
            this.toolBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolBar.ImageList = this.imageList;
            this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
            this.sep0.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            this.toolBarButtonZoomIn.ImageIndex = 0;
            this.toolBarButtonZoomOut.ImageIndex = 1;
            this.sep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            this.toolBarButtonFit.ImageIndex = 2;
            this.sep2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            this.toolBarButtonMove.ImageIndex = 3;
            this.toolBarButtonMove.Pushed = true;
            this.toolBarButtonMove.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.hScrollBar.Location = new System.Drawing.Point(0, 200);
            this.hScrollBar.Maximum = 109;
            this.hScrollBar.Size = new System.Drawing.Size(152, 16);
            this.hScrollBar.ValueChanged += new System.EventHandler(this.hScrollBar_ValueChanged);
            this.vScrollBar.Location = new System.Drawing.Point(152, 0);
            this.vScrollBar.Maximum = 109;
            this.vScrollBar.Size = new System.Drawing.Size(16, 200);
            this.vScrollBar.ValueChanged += new System.EventHandler(this.vScrollBar_ValueChanged);
            this.picCorner.Location = new System.Drawing.Point(152, 200);
            this.picCorner.Size = new System.Drawing.Size(16, 16);
            this.openFileDialog.Filter = "Image Files|*.jpg,*.bmp,*.gif";
            this.openFileDialog.InitialDirectory = "\\device";
            this.panMain.BackColor = System.Drawing.Color.DimGray;
            this.panMain.Controls.Add(this.picCorner);
            this.panMain.Controls.Add(this.hScrollBar);
            this.panMain.Controls.Add(this.vScrollBar);
            this.panMain.Controls.Add(this.picMain);
            this.panMain.Location = new System.Drawing.Point(0, 20);
            this.panMain.Size = new System.Drawing.Size(171, 219);
            this.labelTitle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.labelTitle.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.labelTitle.Location = new System.Drawing.Point(4, 2);
            this.labelTitle.Size = new System.Drawing.Size(184, 14);
            this.labelTitle.Text = "Image Viewer";
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.ClientSize = new System.Drawing.Size(208, 265);
            this.Controls.Add(this.toolBar);
            this.Controls.Add(this.panMain);
            this.Controls.Add(this.labelTitle);
            this.Location = new System.Drawing.Point(0, 120);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Image Viewer";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseDown);
            this.GotFocus += new System.EventHandler(this.FormMain_GotFocus);
            this.LostFocus += new System.EventHandler(this.FormMain_LostFocus);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseMove);
        }
        #endregion

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            Application.Run(new FormMain());
        }

        /// <summary>
        /// picMain uses StretchImage, so changing its size scales the drawing; integer division
        /// truncates, e.g. a 101 px tall image becomes 25 px at 25%.
        /// </summary>
        private void menuZoom25_Click(object sender, System.EventArgs e)
        {
            if (picMain.Image == null)
                return;
            picMain.Height = picMain.Image.Height / 4;
            picMain.Width = picMain.Image.Width / 4;
            relocate();
        }

        private void menuZoom50_Click(object sender, System.EventArgs e)
        {
            if (picMain.Image == null)
                return;
            picMain.Height = picMain.Image.Height / 2;
            picMain.Width = picMain.Image.Width / 2;
            relocate();
        }

        private void menuZoom100_Click(object sender, System.EventArgs e)
        {
            if (picMain.Image == null)
                return;
            picMain.Height = picMain.Image.Height;
            picMain.Width = picMain.Image.Width;
            relocate();
        }

        private void menuZoom200_Click(object sender, System.EventArgs e)
        {
            if (picMain.Image == null)
                return;
            picMain.Height = picMain.Image.Height * 2;
            picMain.Width = picMain.Image.Width * 2;
            relocate();
        }

        private void menuZoom400_Click(object sender, System.EventArgs e)
        {
            if (picMain.Image == null)
                return;
            picMain.Height = picMain.Image.Height * 4;
            picMain.Width = picMain.Image.Width * 4;
            relocate();
        }


        /// <summary>
        /// Compares height/width ratios to choose the limiting side, e.g. a 300x200 image (0.667)
        /// in a 171x219 panel (1.28) takes width 171 and height (int)(171*0.667) = 114.
        /// </summary>
        private void menuItemFit_Click(object sender, System.EventArgs e)
        {
            if (picMain.Image == null)
                return;
            float imageRatio, panelRatio;
            imageRatio = (float)picMain.Image.Height / picMain.Image.Width;
            panelRatio = (float)this.panMain.Height / this.panMain.Width;
            // A relatively taller image is bounded by the panel height, and its width follows from
            // the ratio.
            if(imageRatio >= panelRatio)
            {
                picMain.Height = this.panMain.Height;
                picMain.Width = (int)(picMain.Height / imageRatio);
            }
            else
            {
                picMain.Width = this.panMain.Width;
                picMain.Height = (int)(picMain.Width * imageRatio);
            }
            relocate();
        }

        /// <summary>
        /// Dispatches on the button's ImageIndex rather than on the button object, so these indices
        /// must match the imageList order set in InitializeComponent.
        /// </summary>
        private void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            if (e.Button.ImageIndex == 0)
                menuItemZin_Click(sender, e);
            else if (e.Button.ImageIndex == 1)
                menuItemZout_Click(sender, e);
            else if (e.Button.ImageIndex == 2)
                menuItemFit_Click(sender, e);
            else if (e.Button.ImageIndex == 3)
                if(toolBarButtonMove.Pushed == true)
                    picMain.ContextMenu = null;
                else
                    picMain.ContextMenu = mainMenu;
        }

        /// <summary>
        /// Setting both scrollbars to 0 may fire their ValueChanged handlers, which move the
        /// picture to 0. The lines after then set the final position: a picture smaller than the
        /// panel is centred, e.g. height 119 in a 219 panel gives top 50.
        /// </summary>
        private void relocate()
        {
            hScrollBar.Value = 0;
            vScrollBar.Value = 0;
            if (picMain.Height >= panMain.Height)
                picMain.Top = 0;
            else
                picMain.Top = (panMain.Height - picMain.Height) / 2;
            if (picMain.Width >= panMain.Width)
                picMain.Left = 0;
            else
                picMain.Left = (panMain.Width - picMain.Width) / 2;
        }

        private void vScrollBar_ValueChanged(object sender, System.EventArgs e)
        {
            // Maps the value onto an offset from 0 down to hScrollBar.Top minus the picture
            // height. With Maximum 109 and the default LargeChange of 10, the highest reachable
            // value is 100, which aligns the picture's bottom with the bar; e.g. bar top 200,
            // picture 400, value 50 gives top -100.
            picMain.Top = (hScrollBar.Top - picMain.Height) * vScrollBar.Value / 100;
        }

        private void hScrollBar_ValueChanged(object sender, System.EventArgs e)
        {
            // Same mapping horizontally, with the vertical bar's left edge as the visible width.
            picMain.Left = (vScrollBar.Left - picMain.Width) * hScrollBar.Value / 100;
        }

        private void FormMain_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // MousePosition is in screen coordinates; adding the negated press point keeps the
                // grabbed spot under the cursor.
                Point pos = Control.MousePosition;
                pos.Offset(mouse_offset.X, mouse_offset.Y);
                this.Location = pos;
            }
        }

        private void FormMain_MouseDown(object sender, MouseEventArgs e)
        {
            mouse_offset = new Point(-e.X, -e.Y);
        }

        private void picMain_MouseDown(object sender, MouseEventArgs e)
        {
            mouse_offset = new Point(-e.X, -e.Y);
        }

        private void picMain_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (toolBarButtonMove.Pushed == true)
                {
                    // mouse_offset plus the current position is the movement since the press, e.g.
                    // a press at (10,10) and a move at (13,12) shift the picture by (3,2). That
                    // puts the grabbed point back at (10,10) relative to the picture, so the
                    // offset stays valid for the next move.
                    picMain.Top += mouse_offset.Y + e.Y;
                    picMain.Left += mouse_offset.X + e.X;
                }
            }
        }

        /// <summary>
        /// Reads the config file line by line: image path, then "left,top,width,height", then the
        /// scrollbar flag (1 shows them), then the title bar height.
        /// </summary>
        private void loadFile()
        {
            StreamReader InputFileStream;
            string fileToRead;
            try
            {
                // Convert.ToString turns a missing key or value into an empty string, which sends
                // control to the fallback path.
                filename = Convert.ToString(OpenNETCF.Win32.Registry.ClassesRoot.OpenSubKey(@"\imvfile\Shell\Open\Filename")?.GetValue(""));
                if (filename == string.Empty || filename == "null")
                {
                    filename = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    filename = Path.GetDirectoryName(filename);
                    filename = Path.Combine(filename, "config.imv");
                }

                InputFileStream = new StreamReader(filename);
                fileToRead = InputFileStream.ReadLine();
                try
                {
                    // The old image is disposed only after the new one is assigned, so picMain
                    // never holds a disposed image; if Bitmap throws, the old image stays.
                    Image oldImage = picMain.Image;
                    picMain.Image = new Bitmap(fileToRead);
                    if (oldImage != null)
                        oldImage.Dispose();
                    // Shows the new image at its natural size and centres it.
                    menuZoom100_Click(null, null);
                }
                catch
                {
                    // An image failure still lets the remaining config lines be applied.
                    noLoad = true;
                    MessageBox.Show("Error loading  Image");
                }

                string[] cfgCoordinate;
                int cfgScrollbar;
                cfgCoordinate = InputFileStream.ReadLine().Split(',');
                Left = Convert.ToInt32(cfgCoordinate[0]);
                Top = Convert.ToInt32(cfgCoordinate[1]);
                Width = Convert.ToInt32(cfgCoordinate[2]);
                Height = Convert.ToInt32(cfgCoordinate[3]);

                cfgScrollbar = Convert.ToInt32(InputFileStream.ReadLine().Trim());
                if (cfgScrollbar == 1)
                {
                    this.menuItemScroll.Checked = true;
                    this.hScrollBar.Show();
                    this.vScrollBar.Show();
                    this.picCorner.Show();
                }
                else
                {
                    this.menuItemScroll.Checked = false;
                    this.hScrollBar.Hide();
                    this.vScrollBar.Hide();
                    this.picCorner.Hide();
                }

                titleBarHeight = Convert.ToInt32(InputFileStream.ReadLine().Trim());
                InputFileStream.Close();
            }
            catch
            {
                noLoad = true;
                MessageBox.Show("Error reading configuration file.");
            }
            // Layout runs even after a failure, using whatever titleBarHeight last held.
            panMain.Top = titleBarHeight;
            panMain.Height = this.Height - titleBarHeight - toolBar.Height;
            panMain.Width = this.Width;

            // Places the scrollbars along the panel's bottom and right edges and puts picCorner in
            // the square where they meet.
            hScrollBar.Top = panMain.Height - hScrollBar.Height;
            vScrollBar.Left = panMain.Width - vScrollBar.Width;
            hScrollBar.Width = panMain.Width - vScrollBar.Width;
            vScrollBar.Height = panMain.Height - hScrollBar.Height;
            this.picCorner.Left = this.vScrollBar.Left;
            this.picCorner.Top = this.hScrollBar.Top;
        }

        private void FormMain_GotFocus(object sender, EventArgs e)
        {
            // Switches between caption colours on focus changes so the borderless form shows
            // whether it is active.
            BackColor = SystemColors.ActiveCaption;
            if (!noLoad)
                loadFile();
            noLoad = false;
        }

        private void FormMain_LostFocus(object sender, EventArgs e)
        {
            BackColor = SystemColors.InactiveCaption;
        }

        private void menuItemZout_Click(object sender, EventArgs e)
        {
            // Unlike the preset zooms, this has no image check and works on the current size, so
            // truncation builds up: 101 halves to 50 and doubles back to 100.
            picMain.Height /= 2;
            picMain.Width /= 2;
            relocate();
        }

        private void menuItemZin_Click(object sender, EventArgs e)
        {
            picMain.Height *= 2;
            picMain.Width *= 2;
            relocate();
        }

        private void menuItemScroll_Click(object sender, EventArgs e)
        {
            // Only shows or hides the scrollbars; the picture's position is left as it is.
            menuItemScroll.Checked = !menuItemScroll.Checked;
            if (menuItemScroll.Checked)
            {
                hScrollBar.Show();
                vScrollBar.Show();
                this.picCorner.Show();

            }
            else
            {
                hScrollBar.Hide();
                vScrollBar.Hide();
                this.picCorner.Hide();
            }
        }

    }
}
