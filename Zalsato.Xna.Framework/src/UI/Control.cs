/*
 * Implements a UI element that forms a tree of child controls, places itself against its parent by
 * anchoring or docking, and draws a nine-slice skin, an optional background image and text.
 * Changes to text, alignment or size call Invalidate, which marks the control and every ancestor
 * dirty. Prepare then walks down from each dirty control, renders it into its own render target
 * and keeps the result as a texture. Draw only paints those cached textures at absolute positions
 * and recurses into visible children, so Prepare must run before Draw for changes to show. The
 * sprite batch and the active control both come from a UI service fetched in Initialize.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Zalsato.Xna.Framework.Graphics;

namespace Zalsato.Xna.Framework.UI
{
    /// <summary>
    /// Location is relative to the parent's outer top-left corner, not its client area. The order
    /// of Controls is the draw order, so later children paint over earlier ones.
    /// </summary>
    public class Control : DrawableGameComponent
    {
        /// <summary>
        /// Null for a root control; absolute coordinates, docking and anchoring are all measured
        /// against it.
        /// </summary>
        private Control parent;
        /// <summary>
        /// Supplies the sprite batch used for all drawing and the active control. It is set only in
        /// Initialize, so Focused, Draw and DrawCore need Initialize to have run first.
        /// </summary>
        private IInternalUIService uiService;

        private string name;
        private object tag;

        private string text;

        private string fontAsset = ".\\Content\\Fonts\\control";
        private Color fontColor = Color.White;
        private ContentAlignment textAlign = ContentAlignment.MiddleCenter;
        private Color backColor = Color.TransparentBlack;

        /// <summary>
        /// Skin texture asset and the area inside it that DrawCore cuts into nine slices.
        /// skinMargin is the thickness of the border slices in both the source and the control, and
        /// it also defines ClientBounds.
        /// </summary>
        private string skinAsset = ".\\Content\\Textures\\skin";
        private Rectangle skinRectangle = new Rectangle(0, 0, 256, 256);
        private Padding skinMargin = new Padding(8);
        /// <summary>
        /// How the four edge slices fill their areas; the corners are drawn at margin size whatever
        /// this is set to.
        /// </summary>
        private ImageLayout nonClientAreaSkinLayout = ImageLayout.Stretch;

        private string backgroundImageAsset;
        private ImageLayout backgroundImageLayout;
        private ContentAlignment backgroundImageAlign;
        private ImageLayout clientAreaSkinLayout;

        private ControlCollection controls;
        private Point location;
        private Size size;
        private Size minimumSize;
        private Size maximumSize;

        private bool tabStop;
        private int tabIndex;

        private AnchorStyle anchor;
        private DockStyle dock;

        private Padding padding;

        /// <summary>
        /// Created lazily in Prepare at the control's size and recreated when Size no longer
        /// matches. texture is the snapshot taken from it after each render, and it is what Draw
        /// paints.
        /// </summary>
        private RenderTarget2D renderTarget;
        private Texture2D texture;

        /// <summary>
        /// Dirty flag; it starts true so the first Prepare renders. Invalidate and visibility
        /// changes set it to Visible, so a hidden control is not re-rendered until it becomes
        /// visible again.
        /// </summary>
        private bool invalidate = true;

        public Control(Game game, string name)
            : base(game)
        {
            // Name has no setter, so it is fixed here; null and empty are both rejected with
            // ArgumentNullException.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            this.name = name;
            this.controls = new ControlCollection(this);
        }

        #region Properties

        public Control Parent
        {
            get { return parent; }
            // A new parent re-applies Dock against that parent's size at once. With a null parent,
            // OnDockChanged returns without changing anything.
            internal set
            {
                if (parent != value)
                {
                    parent = value;
                    OnDockChanged();
                }
            }
        }

        public string Name
        {
            get { return name; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public ControlCollection Controls
        {
            get { return controls; }
        }

        public Point Location
        {
            get { return location; }
            // Moving does not invalidate, because the cached texture is simply drawn at the new
            // absolute position. Dock and anchor rules are not re-applied on a move.
            set { location = value; }
        }

        public int Left
        {
            get { return location.X; }
        }

        public int Right
        {
            get { return location.X + size.Width; }
        }

        public int Top
        {
            get { return location.Y; }
        }

        public int Bottom
        {
            get { return location.Y + size.Height; }
        }

        public Size Size
        {
            get { return size; }
            set
            {
                // Children are told only after the new size is stored. In OnParentSized,
                // parent.Width is therefore already the new width while oldSize holds the previous
                // one, and the difference drives their adjustments. Assigning an equal size does
                // none of this.
                if (size != value)
                {
                    Size oldSize = size;
                    size = value;
                    this.Invalidate();
                    for (int i = 0; i < controls.Count; i++)
                    {
                        controls[i].OnParentSized(ref oldSize);
                    }
                }
            }
        }

        public int Width
        {
            get { return size.Width; }
        }

        public int Height
        {
            get { return size.Height; }
        }

        public Rectangle Bounds
        {
            get { return new Rectangle(this.Left, this.Top, this.Width, this.Height); }
        }

        /// <summary>
        /// Sums Location up the parent chain: a child at (5,5) inside a root at (10,20) is at
        /// (15,25). A root's Location is already absolute.
        /// </summary>
        protected Point AbsoluteLocation
        {
            get
            {
                if (this.parent != null)
                    return new Point(this.AbsoluteLeft, this.AbsoluteTop);
                return this.location;
            }
        }

        protected int AbsoluteLeft
        {
            get
            {
                if (this.parent != null)
                    return this.parent.AbsoluteLeft + location.X;
                return this.location.X;
            }
        }

        protected int AbsoluteTop
        {
            get
            {
                if (this.parent != null)
                    return this.parent.AbsoluteTop + location.Y;
                return this.location.Y;
            }
        }

        protected Rectangle AbsoluteBounds
        {
            get
            {
                Point location = this.AbsoluteLocation;
                return new Rectangle(location.X, location.Y, this.Width, this.Height);
            }
        }

        /// <summary>
        /// Uses the control's own coordinates, inset by skinMargin. With the default margin of 8, a
        /// 100x50 control gives (8,8,84,34). Text is laid out in this area.
        /// </summary>
        public Rectangle ClientBounds
        {
            get { return new Rectangle(this.skinMargin.Left, this.skinMargin.Top, this.Width - this.skinMargin.Horizontal, this.Height - this.skinMargin.Vertical); }
        }

        public string Text
        {
            get { return this.text; }
            set
            {
                // Only a real change invalidates, so assigning the same string causes no
                // re-render.
                if (this.text != value)
                {
                    this.text = value;
                    this.Invalidate();
                }
            }
        }

        public ContentAlignment TextAlign
        {
            get { return textAlign; }
            set
            {
                if (textAlign != value)
                {
                    this.textAlign = value;
                    this.Invalidate();
                }
            }
        }

        public virtual bool CanFocus
        {
            // A disabled or hidden control cannot take focus. The property is virtual, so derived
            // controls can narrow this further.
            get { return this.Enabled && this.Visible; }
        }

        public bool Focused
        {
            get { return uiService.ActiveControl == this; }
            set
            {
                // Ignored when CanFocus is false or the state already matches. Setting false
                // clears the service's active control rather than moving focus to another control.
                if (this.CanFocus && this.Focused != value)
                    uiService.ActiveControl = value ? this : null;
            }
        }

        public int TabIndex
        {
            get { return tabIndex; }
            set { tabIndex = value; }
        }

        public AnchorStyle Anchor
        {
            get { return this.anchor; }
            set
            {
                // Anchoring and docking exclude each other, so setting an anchor clears Dock.
                // Setting Dock does not clear the anchor, but OnParentSized ignores anchors while
                // Dock is not None.
                if (this.anchor != value)
                {
                    this.anchor = value;
                    this.Dock = DockStyle.None;
                }
            }
        }

        public DockStyle Dock
        {
            get { return this.dock; }
            set
            {
                // The new dock is applied immediately against the current parent. Switching to
                // None leaves the control where docking last put it.
                if (this.dock != value)
                {
                    this.dock = value;
                    this.OnDockChanged();
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The walk starts at control's parent, so only strict descendants count: Contains(this)
        /// and Contains(null) are false. IsDescendant below also counts the control itself.
        /// </summary>
        public bool Contains(Control control)
        {
            while (control != null)
            {
                control = control.Parent;
                if (control == null)
                    return false;
                if (control == this)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns whether this is the active control afterwards, which is false when CanFocus
        /// fails.
        /// </summary>
        public bool Focus()
        {
            this.Focused = true;
            return this.Focused;
        }

        /// <summary>
        /// Walks from descendant up through its parents and returns true when this is met,
        /// including when descendant is this.
        /// </summary>
        public bool IsDescendant(Control descendant)
        {
            for (var control = descendant; control != null; control = control.Parent)
            {
                if (control == this)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Subtracts the absolute position, so (100,100) with the control at (15,25) gives (85,75).
        /// The origin is the control's outer corner, not ClientBounds.
        /// </summary>
        public Point PointToClient(Point point)
        {
            point.X -= this.AbsoluteLeft;
            point.Y -= this.AbsoluteTop;
            return point;
        }

        /// <summary>
        /// Inverse of PointToClient: adds the absolute position back.
        /// </summary>
        public Point PointToScreen(Point point)
        {
            point.X += this.AbsoluteLeft;
            point.Y += this.AbsoluteTop;
            return point;
        }

        /// <summary>
        /// Moves only the rectangle's position, as PointToClient does; its size is unchanged.
        /// </summary>
        public Rectangle RectangleToClient(Rectangle rectangle)
        {
            rectangle.Offset(-this.AbsoluteLeft, -this.AbsoluteTop);
            return rectangle;
        }

        public Rectangle RectangleToScreen(Rectangle rectangle)
        {
            rectangle.Offset(this.AbsoluteLeft, this.AbsoluteTop);
            return rectangle;
        }

        /// <summary>
        /// Moving the control to the end of its parent's collection makes Draw paint it last, over
        /// its siblings. A root control, or one not found in its parent's list, is left alone.
        /// </summary>
        public void BringToFront()
        {
            Control parent = this.parent;
            if (this.parent != null)
            {
                int index = this.parent.Controls.IndexOf(this);
                if (index != -1)
                {
                    this.parent.Controls.RemoveAt(index);
                    parent.Controls.Insert(parent.Controls.Count, this);
                }
            }
        }
        
        /// <summary>
        /// Index 0 is painted first, so every sibling draws over this control.
        /// </summary>
        public void SendToBack()
        {
            Control parent = this.parent;
            if (this.parent != null)
            {
                int index = this.parent.Controls.IndexOf(this);
                if (index != -1)
                {
                    this.parent.Controls.RemoveAt(index);
                    parent.Controls.Insert(0, this);
                }
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Releases the cached texture and render target and disposes every child as well, so
        /// children must not be reused once their parent is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.texture != null)
                    this.texture.Dispose();
                if (this.renderTarget != null)
                    this.renderTarget.Dispose();
                for (int i = 0; i < this.controls.Count; i++)
                {
                    this.controls[i].Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Adjusts this control after its parent changed from oldSize to its current size. A docked
        /// control just re-docks. Otherwise, anchored right only moves by the width change,
        /// anchored left and right grows by it, and anchored to neither stays centered. Top and
        /// bottom work the same way vertically, and left-only or top-only leave that axis alone.
        /// </summary>
        private void OnParentSized(ref Size oldSize)
        {
            if (this.dock != DockStyle.None)
            {
                this.OnDockChanged();
                return;
            }
            Point offset = Point.Zero;
            Size sizeOffset = Size.Empty;
            // For example, when the parent grows from 200 to 250 wide, a right-only control moves
            // 50 right and a left-and-right control grows 50 wider.
            if ((this.anchor & AnchorStyle.Right) != AnchorStyle.None)
            {
                if ((this.anchor & AnchorStyle.Left) == AnchorStyle.None)
                    offset.X = parent.Width - oldSize.Width;
                else
                    sizeOffset.Width = parent.Width - oldSize.Width;
            }
            if ((this.anchor & AnchorStyle.Bottom) != AnchorStyle.None)
            {
                if ((this.anchor & AnchorStyle.Top) == AnchorStyle.None)
                    offset.Y = parent.Height - oldSize.Height;
                else
                    sizeOffset.Height = parent.Height - oldSize.Height;
            }
            // Moving by half the change keeps the control centered. For an odd width, a nonzero
            // delta is first pushed one further from zero: width 25 turns delta 11 into 12, a move
            // of 6, and -11 into -12, a move of -6. With an even width, 11 moves 5 and -11 moves
            // -6, because the arithmetic shift rounds down.
            if ((this.anchor & AnchorStyle.Left) == AnchorStyle.None &&
                (this.anchor & AnchorStyle.Right) == AnchorStyle.None)
            {
                int delta = parent.Width - oldSize.Width;
                if (this.Width % 2 != 0 && delta != 0)
                    delta += delta / System.Math.Abs(delta);
                offset.X = delta >> 1;
            }
            if ((this.anchor & AnchorStyle.Top) == AnchorStyle.None &&
                (this.anchor & AnchorStyle.Bottom) == AnchorStyle.None)
            {
                int delta = parent.Height - oldSize.Height;
                if (this.Height % 2 != 0 && delta != 0)
                    delta += delta / System.Math.Abs(delta);
                offset.Y = delta >> 1;
            }
            // Location is changed through the field, so moving causes no re-render; only a size
            // change invalidates.
            if (offset != Point.Zero)
            {
                this.location.X += offset.X;
                this.location.Y += offset.Y;
            }
            // Growing through Size also passes the resize on to this control's own children.
            if (!sizeOffset.IsEmpty)
            {
                this.Size += sizeOffset;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Places the control against the parent's full bounds, starting at (0,0) and ignoring the
        /// parent's skin margin. Left and Top keep their width or height and stretch the other side
        /// to the parent, and Right and Bottom do the same at the far edge. Fill takes the parent's
        /// whole size. For example, in a 300x200 parent, a 50x40 control at (10,10) docked Right
        /// moves to (250,0) and becomes 50x200.
        /// </summary>
        private void OnDockChanged()
        {
            // There is nothing to dock against yet; the Parent setter calls this again once a
            // parent is set.
            if (this.parent == null)
                return;
            Point offset = Point.Zero;
            Size sizeOffset = Size.Empty;
            switch (this.dock)
            {
                case DockStyle.Left:
                    offset.X = -location.X;
                    offset.Y = -location.Y;
                    sizeOffset.Height = parent.Height - this.Height;
                    break;
                case DockStyle.Top:
                    offset.X = -location.X;
                    offset.Y = -location.Y;
                    sizeOffset.Width = parent.Width - this.Width;
                    break;
                case DockStyle.Right:
                    offset.X = parent.Width - this.Width - this.Location.X;
                    offset.Y = -this.Location.Y;
                    sizeOffset.Height = parent.Height - this.Height;
                    break;
                case DockStyle.Bottom:
                    offset.X = -this.Location.X;
                    offset.Y = parent.Height - this.Height - this.Location.Y;
                    sizeOffset.Width = parent.Width - this.Width;
                    break;
                case DockStyle.Fill:
                    offset.X = -location.X;
                    offset.Y = -location.Y;
                    sizeOffset = parent.Size - this.Size;
                    break;
                case DockStyle.None:
                    break;
            }
            if (offset != Point.Zero)
            {
                this.location.X += offset.X;
                this.location.Y += offset.Y;
            }
            if (!sizeOffset.IsEmpty)
            {
                this.Size += sizeOffset;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Every ancestor is marked dirty first, because Prepare only descends below a dirty
        /// control; without this, a Prepare started at the root would never reach this control. The
        /// ancestors also re-render, and a hidden control stays clean.
        /// </summary>
        private void Invalidate()
        {
            if (this.parent != null)
                this.parent.Invalidate();
            this.invalidate = this.Visible;
        }

        protected override void OnVisibleChanged(object sender, EventArgs args)
        {
            // Becoming visible forces a re-render at the next Prepare, and becoming hidden clears
            // the flag.
            base.OnVisibleChanged(sender, args);
            this.invalidate = this.Visible;
        }
        
        public override void Initialize()
        {
            // The service is fetched before base.Initialize, which in XNA also triggers
            // LoadContent. Children are initialized after their parent.
            this.uiService = this.Game.GetService<IInternalUIService>();
            base.Initialize();
            for (int i = 0; i < this.controls.Count; i++)
            {
                this.controls[i].Initialize();
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // A disabled child is not called at all, so its whole subtree stops updating.
            for (int i = 0; i < this.controls.Count; i++)
            {
                if (this.controls[i].Enabled)
                    this.controls[i].Update(gameTime);
            }
        }

        /// <summary>
        /// Paints the texture from the last Prepare at the absolute position through the service's
        /// sprite batch, then paints visible children over it in collection order. A control that
        /// was never prepared has no texture, so only its children are drawn. Hidden children are
        /// skipped together with their subtrees.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (this.texture != null)
            {
                var absoluteLocation = this.AbsoluteLocation;
                this.uiService.SpriteBatch.Draw(this.texture,
                    new Vector2(absoluteLocation.X, absoluteLocation.Y), Color.White);
            }

            for (int i = 0; i < this.controls.Count; i++)
            {
                if (this.controls[i].Visible)
                    this.controls[i].Draw(gameTime);
            }
            base.Draw(gameTime);
        }

        internal void Prepare(GameTime gameTime)
        {
            // A clean control skips its whole subtree, while a dirty one re-renders itself and
            // then lets each child decide for itself.
            if (this.invalidate)
            {
                // Created on first use at the current size, with the back buffer's format and
                // multisampling. PreserveContents keeps the target's contents when another target
                // is set.
                if (this.renderTarget == null)
                    this.renderTarget = new RenderTarget2D(
                        this.GraphicsDevice,
                        this.Width,
                        this.Height, 
                        1,
                        this.GraphicsDevice.PresentationParameters.BackBufferFormat,
                        this.GraphicsDevice.PresentationParameters.MultiSampleType,
                        this.GraphicsDevice.PresentationParameters.MultiSampleQuality,
                        RenderTargetUsage.PreserveContents);
                else if (this.renderTarget.Width != this.Width ||
                         this.renderTarget.Height != this.Height)
                {
                    // On resize, the old texture and target are both released before a correctly
                    // sized target replaces them.
                    if (this.texture != null)
                        this.texture.Dispose();
                    this.renderTarget.Dispose();
                    this.renderTarget = new RenderTarget2D(
                        this.GraphicsDevice, 
                        this.Width, 
                        this.Height, 
                        1,
                        this.GraphicsDevice.PresentationParameters.BackBufferFormat,
                        this.GraphicsDevice.PresentationParameters.MultiSampleType,
                        this.GraphicsDevice.PresentationParameters.MultiSampleQuality,
                        RenderTargetUsage.PreserveContents);
                }
                // Renders into slot 0. The finally block resets slot 0 to the back buffer even
                // when DrawCore throws, and takes the texture in either case. Prepare must
                // therefore not be called while another render target is in use.
                this.GraphicsDevice.SetRenderTarget(0, this.renderTarget);
                try
                {
                    this.GraphicsDevice.Clear(this.backColor);
                    this.DrawCore(gameTime);
                }
                finally
                {
                    this.GraphicsDevice.SetRenderTarget(0, null);
                    this.texture = renderTarget.GetTexture();
                }
                // Children are prepared only after this control's target is released, so each
                // child sets its own target without nesting.
                for (int i = 0; i < this.controls.Count; i++)
                {
                    this.controls[i].Prepare(gameTime);
                }
                // The flag is cleared after the children are done. If a child throws, the flag
                // stays set and the next Prepare tries again.
                this.invalidate = false;
            }
        }

        /// <summary>
        /// Draws in local coordinates from (0,0) to (Width,Height) into the control's render
        /// target: the skin slices, then an optional background image, then the text. Everything
        /// goes through one sprite batch, which this method begins and ends. Derived controls can
        /// override this to change the look.
        /// </summary>
        protected virtual void DrawCore(GameTime gameTime)
        {
            var texture = this.Game.GetContent().Load<Texture2D>(this.skinAsset);
            this.uiService.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend,
                    SpriteSortMode.Deferred, SaveStateMode.SaveState);
            // region and skinRectangle are cut by the same margin. With the default 256x256 skin,
            // a margin of 8 and a 100x50 control, the center maps source (8,8,240,240) onto
            // destination (8,8,84,34).
            var region = new Rectangle(0, 0, this.Width, this.Height);
            switch (this.clientAreaSkinLayout)
            {
                case ImageLayout.None:
                    break;

                case ImageLayout.Tile:
                    break;

                case ImageLayout.Stretch:
                    this.uiService.SpriteBatch.Draw(texture,
                        Control.GetAlignmentRectangle(ref region, ref this.skinMargin, ContentAlignment.MiddleCenter),
                        Control.GetAlignmentRectangle(ref this.skinRectangle, ref this.skinMargin, ContentAlignment.MiddleCenter),
                        Color.White);
                    break;

                case ImageLayout.Center:
                    break;

                case ImageLayout.Zoom:
                    break;
            }
            // Corners are copied at margin size, so the border keeps its thickness as the control
            // is resized.
            uiService.SpriteBatch.Draw(texture,
                Control.GetAlignmentRectangle(ref region, ref this.skinMargin, ContentAlignment.TopLeft),
                Control.GetAlignmentRectangle(ref this.skinRectangle, ref this.skinMargin, ContentAlignment.TopLeft),
                Color.White);
            uiService.SpriteBatch.Draw(texture,
                Control.GetAlignmentRectangle(ref region, ref this.skinMargin, ContentAlignment.TopRight),
                Control.GetAlignmentRectangle(ref this.skinRectangle, ref this.skinMargin, ContentAlignment.TopRight),
                Color.White);
            uiService.SpriteBatch.Draw(texture,
                Control.GetAlignmentRectangle(ref region, ref this.skinMargin, ContentAlignment.BottomLeft),
                Control.GetAlignmentRectangle(ref this.skinRectangle, ref this.skinMargin, ContentAlignment.BottomLeft),
                Color.White);
            uiService.SpriteBatch.Draw(texture,
                Control.GetAlignmentRectangle(ref region, ref this.skinMargin, ContentAlignment.BottomRight),
                Control.GetAlignmentRectangle(ref this.skinRectangle, ref this.skinMargin, ContentAlignment.BottomRight),
                Color.White);
            switch (this.nonClientAreaSkinLayout)
            {
                case ImageLayout.None:
                    break;

                case ImageLayout.Tile:
                    // Sampler addressing is saved here and restored in the finally block, so
                    // drawing after the tiles keeps the earlier address modes.
                    var addressU = this.GraphicsDevice.SamplerStates[0].AddressU;
                    var addressV = this.GraphicsDevice.SamplerStates[0].AddressV;
                    // A deferred batch sets its own sampler states when it draws, so the tiles are drawn
                    // in an immediate batch that ends before the states are restored.
                    uiService.SpriteBatch.End();
                    uiService.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
                    this.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
                    this.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
                    try
                    {
                        uiService.SpriteBatch.Draw(texture,
                            Control.GetAlignmentRectangle(ref region, ref this.skinMargin, ContentAlignment.TopCenter),
                            Control.GetAlignmentRectangle(ref this.skinRectangle, ref this.skinMargin, ContentAlignment.TopCenter),
                            Color.White);
                        uiService.SpriteBatch.Draw(texture,
                            Control.GetAlignmentRectangle(ref region, ref this.skinMargin, ContentAlignment.MiddleLeft),
                            Control.GetAlignmentRectangle(ref this.skinRectangle, ref this.skinMargin, ContentAlignment.MiddleLeft),
                            Color.White);
                        uiService.SpriteBatch.Draw(texture,
                            Control.GetAlignmentRectangle(ref region, ref this.skinMargin, ContentAlignment.MiddleRight),
                            Control.GetAlignmentRectangle(ref this.skinRectangle, ref this.skinMargin, ContentAlignment.MiddleRight),
                            Color.White);
                        uiService.SpriteBatch.Draw(texture,
                            Control.GetAlignmentRectangle(ref region, ref this.skinMargin, ContentAlignment.BottomCenter),
                            Control.GetAlignmentRectangle(ref this.skinRectangle, ref this.skinMargin, ContentAlignment.BottomCenter),
                            Color.White);
                    }
                    finally
                    {
                        // The deferred batch is begun again after restoring the states, so the
                        // remaining draws and the End at the bottom still have an open batch.
                        uiService.SpriteBatch.End();
                        this.GraphicsDevice.SamplerStates[0].AddressU = addressU;
                        this.GraphicsDevice.SamplerStates[0].AddressV = addressV;
                        uiService.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                    }
                    break;

                case ImageLayout.Stretch:
                    // Edges stretch along their long side: top and bottom slices to the client
                    // width, left and right slices to the client height.
                    uiService.SpriteBatch.Draw(texture,
                        Control.GetAlignmentRectangle(ref region, ref this.skinMargin, ContentAlignment.TopCenter),
                        Control.GetAlignmentRectangle(ref this.skinRectangle, ref this.skinMargin, ContentAlignment.TopCenter),
                        Color.White);
                    uiService.SpriteBatch.Draw(texture,
                        Control.GetAlignmentRectangle(ref region, ref this.skinMargin, ContentAlignment.MiddleLeft),
                        Control.GetAlignmentRectangle(ref this.skinRectangle, ref this.skinMargin, ContentAlignment.MiddleLeft),
                        Color.White);
                    uiService.SpriteBatch.Draw(texture,
                        Control.GetAlignmentRectangle(ref region, ref this.skinMargin, ContentAlignment.MiddleRight),
                        Control.GetAlignmentRectangle(ref this.skinRectangle, ref this.skinMargin, ContentAlignment.MiddleRight),
                        Color.White);
                    uiService.SpriteBatch.Draw(texture,
                        Control.GetAlignmentRectangle(ref region, ref this.skinMargin, ContentAlignment.BottomCenter),
                        Control.GetAlignmentRectangle(ref this.skinRectangle, ref this.skinMargin, ContentAlignment.BottomCenter),
                        Color.White);
                    break;

                case ImageLayout.Center:
                    break;

                case ImageLayout.Zoom:
                    break;
            }
            if (!string.IsNullOrEmpty(this.backgroundImageAsset))
            {
                // Loaded only when an asset is named. When stretched, it fills the same area as
                // the skin's center and is drawn over it, and the null source uses the whole
                // image.
                texture = this.Game.GetContent().Load<Texture2D>(this.backgroundImageAsset);
                switch (this.backgroundImageLayout)
                {
                    case ImageLayout.None:
                        break;

                    case ImageLayout.Tile:
                        break;

                    case ImageLayout.Stretch:
                        uiService.SpriteBatch.Draw(texture,
                            Control.GetAlignmentRectangle(ref region, ref this.skinMargin, ContentAlignment.MiddleCenter),
                            null,
                            Color.White);
                        break;

                    case ImageLayout.Center:
                        break;

                    case ImageLayout.Zoom:
                        break;
                }
            }
            if (!string.IsNullOrEmpty(this.text))
            {
                // Text is drawn last, over the skin and background, and wraps within ClientBounds
                // using flags from ConvertTo.
                var spriteFont = this.Game.GetContent().Load<SpriteFont>(this.fontAsset);
                uiService.SpriteBatch.DrawText(this.text, spriteFont, this.ClientBounds, this.fontColor, Control.ConvertTo(this.textAlign));
            }
            // Ends the batch begun at the top, or reopened after tiling, so the sprites are
            // flushed while this control's render target is still set.
            uiService.SpriteBatch.End();
        }

        /// <summary>
        /// Every result includes WordBreak. The left and top sides need no extra flag, so TopLeft
        /// yields WordBreak alone, and so does any value outside the nine alignments. For example,
        /// BottomCenter gives WordBreak | HorizontalCenter | Bottom.
        /// </summary>
        private static TextFormatFlags ConvertTo(ContentAlignment alignment)
        {
            var flags = TextFormatFlags.WordBreak;
            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                    break;

                case ContentAlignment.TopCenter:
                    flags |= TextFormatFlags.HorizontalCenter;
                    break;

                case ContentAlignment.TopRight:
                    flags |= TextFormatFlags.Right;
                    break;

                case ContentAlignment.MiddleLeft:
                    flags |= TextFormatFlags.VerticalCenter;
                    break;

                case ContentAlignment.MiddleCenter:
                    flags |= TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
                    break;

                case ContentAlignment.MiddleRight:
                    flags |= TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
                    break;

                case ContentAlignment.BottomLeft:
                    flags |= TextFormatFlags.Bottom;
                    break;

                case ContentAlignment.BottomCenter:
                    flags |= TextFormatFlags.HorizontalCenter | TextFormatFlags.Bottom;
                    break;

                case ContentAlignment.BottomRight:
                    flags |= TextFormatFlags.Right | TextFormatFlags.Bottom;
                    break;
            }
            return flags;
        }

        /// <summary>
        /// Returns one of nine slices of rectangle cut by margin. Corners are margin-sized, edges
        /// span the length between the margins, and the center is what is left. For example,
        /// rectangle (0,0,100,50) with margin 8 gives TopRight (92,0,8,8) and MiddleLeft
        /// (0,8,8,34). Both arguments are passed by ref and only read.
        /// </summary>
        private static Rectangle GetAlignmentRectangle(ref Rectangle rectangle, ref Padding margin, ContentAlignment alignment)
        {
            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                    return new Rectangle(
                        rectangle.Left,
                        rectangle.Top,
                        margin.Left,
                        margin.Top);

                case ContentAlignment.TopCenter:
                    return new Rectangle(
                        rectangle.Left + margin.Left,
                        rectangle.Top,
                        rectangle.Width - margin.Horizontal,
                        margin.Top);

                case ContentAlignment.TopRight:
                    return new Rectangle(
                        rectangle.Right - margin.Right,
                        rectangle.Top,
                        margin.Right,
                        margin.Top);

                case ContentAlignment.MiddleLeft:
                    return new Rectangle(
                        rectangle.Left,
                        rectangle.Top + margin.Top,
                        margin.Left,
                        rectangle.Height - margin.Vertical);

                case ContentAlignment.MiddleCenter:
                    return new Rectangle(
                        rectangle.Left + margin.Left,
                        rectangle.Top + margin.Top,
                        rectangle.Width - margin.Horizontal,
                        rectangle.Height - margin.Vertical);

                case ContentAlignment.MiddleRight:
                    return new Rectangle(
                        rectangle.Right - margin.Right,
                        rectangle.Top + margin.Top,
                        margin.Right,
                        rectangle.Height - margin.Vertical);

                case ContentAlignment.BottomLeft:
                    return new Rectangle(
                        rectangle.Left,
                        rectangle.Bottom - margin.Bottom,
                        margin.Left,
                        margin.Bottom);

                case ContentAlignment.BottomCenter:
                    return new Rectangle(
                        rectangle.Left + margin.Left,
                        rectangle.Bottom - margin.Bottom,
                        rectangle.Width - margin.Horizontal,
                        margin.Bottom);

                case ContentAlignment.BottomRight:
                    return new Rectangle(
                        rectangle.Right - margin.Right,
                        rectangle.Bottom - margin.Bottom,
                        margin.Right,
                        margin.Bottom);
                // Any value outside the nine alignments gives an empty rectangle.
                default:
                    return Rectangle.Empty;
            }
        }
        #endregion
    }
}
