/*
 * Drives ImageViewer's FormMain as a real shown form: each test writes a blank PNG and a .imv file
 * (image path, then layout lines) in its own temp directory, stores the .imv path in the imvfile
 * registry value, shows the form and pumps messages. Private controls are read by reflection, and
 * protected On* handlers are invoked directly to stand in for mouse and focus input. A timer
 * closes and counts any modal dialog so error dialogs cannot block a test. Parallel runs are
 * disabled because tests share the registry key, the current directory, Application.OpenForms and
 * the cursor.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ImageViewer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImageViewer.Tests
{
    public class FormMainTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh directory, which
        /// Dispose deletes.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so it fires inside a dialog's modal loop
        /// as well as during Pump.
        /// </summary>
        private readonly Timer dialogCloser = new Timer();
        private FormMain form;
        /// <summary>
        /// Number of dialogs closed by the timer; tests assert it to count error messages.
        /// </summary>
        private int dialogs;
        /// <summary>
        /// One-shot flag: only the next dialog closed hands focus back to the form.
        /// </summary>
        private bool returnFocus;

        public FormMainTests()
        {
            Directory.CreateDirectory(dir);
            // Closes each modal dialog; with returnFocus, focus comes back to the form as that dialog closes, as on the device.
            dialogCloser.Interval = 100;
            dialogCloser.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms)
                    if (!(open is FormMain))
                    {
                        // BeginInvoke queues the focus event, so it runs after the dialog has
                        // closed rather than while it is still open.
                        if (returnFocus)
                            form.BeginInvoke(new Action(() => Raise(form, "OnGotFocus", EventArgs.Empty)));
                        returnFocus = false;
                        open.Close();
                        dialogs++;
                        // One dialog is closed per tick; a second dialog waits for the next tick,
                        // 100 ms later.
                        return;
                    }
            };
            dialogCloser.Start();
        }

        public void Dispose()
        {
            dialogCloser.Dispose();
            if (form != null)
                form.Dispose();
            // The false argument keeps this from throwing when a test never wrote the key.
            Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree("imvfile", false);
            Directory.Delete(dir, true);
        }

        private string Png(int width, int height)
        {
            // The name carries the size, so "300x200.png" and "40x20.png" do not collide; the same
            // size overwrites.
            string path = Path.Combine(dir, width + "x" + height + ".png");
            using (Bitmap bitmap = new Bitmap(width, height))
                bitmap.Save(path, ImageFormat.Png);
            return path;
        }

        /// <summary>
        /// The tests expect the first layout line to become the form bounds, a second line of 0 to
        /// hide the scrollbars, and the third to be the panel's top.
        /// </summary>
        private string Imv(string image, string layout = "10,30,250,300\n1\n24")
        {
            string path = Path.Combine(dir, "test.imv");
            File.WriteAllText(path, image + "\n" + layout + "\n");
            return path;
        }

        // Points the registry value at the file and shows a new FormMain, as Main does
        private FormMain Show(string filename)
        {
            // Disposing the previous form lets one test show two files in turn.
            if (form != null)
                form.Dispose();
            // With null, no value is written, so the key stays absent because Dispose removes it
            // after every test.
            if (filename != null)
                Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"imvfile\Shell\Open\Filename").SetValue("", filename);
            form = new FormMain();
            form.Show();
            Pump();
            return form;
        }

        /// <summary>
        /// Runs the message loop for about 300 ms in 10 ms steps, so loading, layout, timer ticks
        /// and queued BeginInvoke calls all complete before assertions.
        /// </summary>
        private static void Pump()
        {
            DateTime end = DateTime.Now.AddMilliseconds(300);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        private T Get<T>(string field)
        {
            // Reads a private instance field of the current form; the cast requires the field to
            // be of type T.
            return (T)typeof(FormMain).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static void Raise(object control, string method, EventArgs e)
        {
            // Calls the protected handler directly, so no window message or real input is needed.
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        private static void Press(object control, int x, int y)
        {
            Raise(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        private static void Drag(object control, int x, int y)
        {
            Raise(control, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, x, y, 0));
        }

        private void Click(string button)
        {
            Rectangle r = Get<ToolBarButton>(button).Rectangle;
            // Aims at the button's centre, e.g. a rectangle at (0,0) sized 24x22 gives (12,11),
            // and sends a down then an up there.
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
            Raise(Get<ToolBar>("toolBar"), "OnMouseDown", e);
            Raise(Get<ToolBar>("toolBar"), "OnMouseUp", e);
        }

        private Size PictureSize
        {
            get { return Get<PictureBox>("picMain").Size; }
        }

        [Fact]
        public void StartShowsThePictureAt100PercentInTheFilesLayout()
        {
            // Layout flag 0 means no scrollbars, so the picture shows at its full 300x200 and the
            // panel sits 24 pixels down, directly above the toolbar.
            Show(Imv(Png(300, 200), "10,30,250,300\n0\n24"));

            Assert.Equal(new Size(300, 200), Get<PictureBox>("picMain").Image.Size);
            Assert.Equal(new Size(300, 200), PictureSize);
            Assert.Equal(new Rectangle(10, 30, 250, 300), form.Bounds);
            Assert.False(Get<HScrollBar>("hScrollBar").Visible);
            Assert.False(Get<VScrollBar>("vScrollBar").Visible);
            Assert.False(Get<PictureBox>("picCorner").Visible);
            Assert.Equal(24, Get<Panel>("panMain").Top);
            Assert.Equal(Get<ToolBar>("toolBar").Top, Get<Panel>("panMain").Bottom);
            Assert.Equal(0, form.Controls.GetChildIndex(Get<ToolBar>("toolBar")));
            Assert.Equal(0, dialogs);
        }

        [Fact]
        public void DraggingTheTitleStripKeepsTheGrabbedPointUnderTheCursor()
        {
            Show(Imv(Png(40, 20)));

            // Grab at (50,5) in the form, then move the cursor to (300,200); the form's new
            // location is cursor minus grab point, (250,195), so the event's own (0,0) coordinates
            // are not what positions it.
            Press(form, 50, 5);
            Cursor.Position = new Point(300, 200);
            Drag(form, 0, 0);

            Assert.Equal(new Point(250, 195), form.Location);
        }

        [Fact]
        public void DraggingThePictureMovesItByTheMousesTravel()
        {
            Show(Imv(Png(40, 20)));
            Point start = Get<PictureBox>("picMain").Location;

            Press(Get<PictureBox>("picMain"), 10, 10);
            // Mouse travel from (10,10) to (25,40) is (15,30), which must be added to the
            // picture's location.
            Drag(Get<PictureBox>("picMain"), 25, 40);

            Assert.Equal(new Point(start.X + 15, start.Y + 30), Get<PictureBox>("picMain").Location);
        }

        [Fact]
        public void TitleStripTakesTheCaptionColourOfTheFocus()
        {
            Show(Imv(Png(40, 20)));
            Image first = Get<PictureBox>("picMain").Image;

            Raise(form, "OnLostFocus", EventArgs.Empty);
            Assert.Equal(SystemColors.InactiveCaption, form.BackColor);
            Raise(form, "OnGotFocus", EventArgs.Empty);
            Assert.Equal(SystemColors.ActiveCaption, form.BackColor);
            // the picture read at the earlier focus is released
            Assert.NotSame(first, Get<PictureBox>("picMain").Image);
            // A disposed GDI+ image throws ArgumentException on Width, showing that the form
            // released the old picture when it reloaded it on focus.
            Assert.Throws<ArgumentException>(() => first.Width);
        }

        [Fact]
        public void RegistryKeyFindsAKeyNamedWithALeadingBackslash()
        {
            Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"imvfile\Shell\Open\Filename").SetValue("", "a.imv");

            // The leading backslash must be trimmed by the wrapper, and a missing subkey yields
            // null.
            Assert.Equal("a.imv", OpenNETCF.Win32.Registry.ClassesRoot.OpenSubKey(@"\imvfile\Shell\Open\Filename").GetValue(""));
            Assert.Null(OpenNETCF.Win32.Registry.ClassesRoot.OpenSubKey(@"\imvfile\Shell\Missing"));
        }

        [Theory]
        [InlineData("null")]
        [InlineData("")]
        [InlineData(null)]
        public void WithoutAFileNameConfigImvBesideTheProgramIsRead(string filename)
        {
            // The current directory is process-wide; pointing it at the assembly folder lets the
            // form find config.imv there.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(FormMain).Assembly.Location));
            // "null" and "" are written as the registry value, while null writes nothing; all
            // three must fall back to config.imv.
            Show(filename);

            Assert.Equal(0, dialogs);
            Assert.Equal(new Size(160, 120), PictureSize);
            Assert.Equal(new Rectangle(0, 120, 208, 265), form.Bounds);
            Assert.True(Get<HScrollBar>("hScrollBar").Visible);
            Assert.Equal(20, Get<Panel>("panMain").Top);
        }

        [Fact]
        public void AnImageThatFailsToLoadStillLeavesTheFilesLayout()
        {
            // The missing image raises exactly one dialog, yet the file's bounds, scrollbar flag
            // and panel offset must still apply.
            Show(Imv(Path.Combine(dir, "missing.png"), "10,30,250,300\n0\n24"));

            Assert.Equal(1, dialogs);
            Assert.Equal(new Rectangle(10, 30, 250, 300), form.Bounds);
            Assert.False(Get<HScrollBar>("hScrollBar").Visible);
            Assert.Equal(24, Get<Panel>("panMain").Top);

            Size size = PictureSize;
            // With no image loaded, every zoom and fit item must leave the picture size unchanged.
            foreach (string item in new[] { "menuZoom400", "menuZoom200", "menuZoom100", "menuZoom50", "menuZoom25", "menuItemFit" })
                Get<MenuItem>(item).PerformClick();
            Assert.Equal(size, PictureSize);
        }

        [Fact]
        public void AnUnreadableFileIsReadAgainOnlyAtTheFocusAfterTheDialog()
        {
            // The dialog's close queues a focus event; that focus must not reread the file, so the
            // count stays at 1.
            returnFocus = true;
            Show(Path.Combine(dir, "missing.imv"));
            Assert.Equal(1, dialogs);

            // The next focus rereads the file, and Pump lets the timer close the second dialog.
            Raise(form, "OnGotFocus", EventArgs.Empty);
            Pump();
            Assert.Equal(2, dialogs);
        }

        [Fact]
        public void ZoomPresetsSetTheirShareOfTheImage()
        {
            Show(Imv(Png(40, 20)));

            // Presets scale from the 40x20 original: 400% gives 160x80, 25% gives 10x5, whatever
            // the current zoom.
            Get<MenuItem>("menuZoom400").PerformClick();
            Assert.Equal(new Size(160, 80), PictureSize);
            Get<MenuItem>("menuZoom200").PerformClick();
            Assert.Equal(new Size(80, 40), PictureSize);
            Get<MenuItem>("menuZoom50").PerformClick();
            Assert.Equal(new Size(20, 10), PictureSize);
            Get<MenuItem>("menuZoom25").PerformClick();
            Assert.Equal(new Size(10, 5), PictureSize);
            Get<MenuItem>("menuZoom100").PerformClick();
            Assert.Equal(new Size(40, 20), PictureSize);
        }

        [Fact]
        public void ZoomInDoublesAndZoomOutHalves()
        {
            Show(Imv(Png(40, 20)));

            // Zoom in and out act on the current size: 40x20 doubles to 80x40 and halves back.
            Get<MenuItem>("menuItemZin").PerformClick();
            Assert.Equal(new Size(80, 40), PictureSize);
            Click("toolBarButtonZoomOut");
            Assert.Equal(new Size(40, 20), PictureSize);
            Click("toolBarButtonZoomIn");
            Assert.Equal(new Size(80, 40), PictureSize);
            Get<MenuItem>("menuItemZout").PerformClick();
            Assert.Equal(new Size(40, 20), PictureSize);
        }

        [Fact]
        public void FitToWindowFitsAWideAndATallImageToThePanel()
        {
            Show(Imv(Png(400, 100)));
            Get<MenuItem>("menuItemFit").PerformClick();
            // The wide image is width-bound: 100 × 250 / 400 = 62.5, truncated to 62.
            Assert.Equal(new Size(250, 62), PictureSize);

            Show(Imv(Png(100, 400)));
            Click("toolBarButtonFit");
            int height = Get<Panel>("panMain").Height;
            // The tall image is height-bound, so its width is a quarter of the panel's height.
            Assert.Equal(new Size(height / 4, height), PictureSize);
        }

        [Fact]
        public void ScrollbarHidesAndShowsTheScrollbars()
        {
            Show(Imv(Png(40, 20)));

            // The first click hides both bars and the corner box and unchecks the item; the second
            // click restores them.
            Get<MenuItem>("menuItemScroll").PerformClick();
            Assert.False(Get<MenuItem>("menuItemScroll").Checked);
            Assert.False(Get<HScrollBar>("hScrollBar").Visible);
            Assert.False(Get<VScrollBar>("vScrollBar").Visible);
            Assert.False(Get<PictureBox>("picCorner").Visible);

            Get<MenuItem>("menuItemScroll").PerformClick();
            Assert.True(Get<MenuItem>("menuItemScroll").Checked);
            Assert.True(Get<HScrollBar>("hScrollBar").Visible);
            Assert.True(Get<VScrollBar>("vScrollBar").Visible);
            Assert.True(Get<PictureBox>("picCorner").Visible);
        }

        [Fact]
        public void ScrollingToTheEndBringsThePicturesFarEdgesToTheScrollbars()
        {
            Show(Imv(Png(400, 400)));

            // The test expects 100 to be the end of each bar's range for this 400x400 image.
            Get<HScrollBar>("hScrollBar").Value = 100;
            Get<VScrollBar>("vScrollBar").Value = 100;

            Assert.Equal(Get<VScrollBar>("vScrollBar").Left, Get<PictureBox>("picMain").Right);
            Assert.Equal(Get<HScrollBar>("hScrollBar").Top, Get<PictureBox>("picMain").Bottom);
        }

        [Fact]
        public void MoveSwitchesBetweenDraggingThePictureAndTheContextMenu()
        {
            Show(Imv(Png(40, 20)));
            Point start = Get<PictureBox>("picMain").Location;

            // In this mode the picture gets the main menu as its context menu and ignores
            // dragging; clicking again removes the menu.
            Click("toolBarButtonMove");
            Assert.Same(Get<ContextMenu>("mainMenu"), Get<PictureBox>("picMain").ContextMenu);
            Press(Get<PictureBox>("picMain"), 10, 10);
            Drag(Get<PictureBox>("picMain"), 25, 40);
            Assert.Equal(start, Get<PictureBox>("picMain").Location);

            Click("toolBarButtonMove");
            Assert.Null(Get<PictureBox>("picMain").ContextMenu);
        }
    }
}
