/*
 * Keeps a 2D camera's position, rotation and zoom, turns them into a view matrix, and eases them
 * toward targets over time. Each setter clamps its value to the configured limits and calls
 * Resize, which rebuilds the static View and fires ViewUpdated; the constructor builds the static
 * Projection once. SetTarget methods either apply a value at once or record a start, target and
 * duration that Update eases toward with SmoothStep. Visibility checks and screen/world
 * conversions read the same position, zoom and Offset.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace PlainSight
{
    public class Camera2D
    {
        /// <summary>
        /// Invoked after CreateProjection replaces Projection; ViewUpdated likewise after every
        /// Resize.
        /// </summary>
        public Action ProjectionUpdated;

        public Action ViewUpdated;

        /// <summary>
        /// Static, so every Camera2D instance shares one View, Projection and GraphicsDevice, and
        /// the camera changed last decides them.
        /// </summary>
        public static Matrix View;
        public static Matrix Projection;
        private static GraphicsDevice _graphics;

        private Vector2 _position;
        private float _rotation;
        private float _zoom;

        /// <summary>
        /// Easing state for each channel: start value, target, time so far and duration in seconds,
        /// all read by Update.
        /// </summary>
        private float EndZoomTime;
        private float CurrentZoomTime;
        private float StartZoomPosition;
        private float TargetZoom;

        private float EndMoveTime;
        private float CurrentMoveTime;
        private Vector2 StartMovePosition;
        private Vector2 TargetPosition;

        private float EndRotationTime;
        private float CurrentRotationTime;
        private float StartRotationPosition;
        private float TargetRotation;

        /// <summary>
        /// Exact float comparisons: each stays true until the value equals its target precisely.
        /// </summary>
        public bool IsZooming { get { return Zoom != TargetZoom; } }
        public bool IsRotating { get { return Rotation != TargetRotation; } }
        public bool IsMoving { get { return Position != TargetPosition; } }


        int Width;
        int Height;

        public Camera2D(GraphicsDevice graphics, int width, int height)
        {
            _graphics = graphics;
            Width = width;
            Height = height;


            Projection = Matrix.Identity;
            View = Matrix.Identity;
            // Top is -H/2 and bottom +H/2, and CreateProjection hands these to
            // CreateOrthographicOffCenter as its bottom and top, so y grows downward on screen;
            // for 800x600 the box spans x -400..400 and y -300..300.
            CreateProjection(-ScreenWidth / 2, ScreenWidth / 2, -ScreenHeight / 2, ScreenHeight / 2, -1, 1);
            ResetCamera();
        }

        /// <summary>
        /// The stored _position carries Offset: the getter removes it, and the setter clamps to the
        /// limits scaled by the current Zoom before adding it back. At Zoom 2 with MaxPosition
        /// (1000,1000), a request for (3000,0) is kept as (2000,0).
        /// </summary>
        public Vector2 Position
        {
            get { return _position - Offset; }
            private set
            {
                _position = Vector2.Clamp(value, MinPosition * Zoom, MaxPosition * Zoom) + Offset;
                Resize();
            }
        }

        public float Rotation
        {
            get { return _rotation; }
            private set
            {
                _rotation = MathHelper.Clamp(value, MinRotation, MaxRotation);
                Resize();
            }
        }

        public float Zoom
        {
            get { return _zoom; }
            private set
            {
                _zoom = MathHelper.Clamp(value, MinZoom, MaxZoom);
                Resize();
            }
        }

        /// <summary>
        /// Float division keeps half pixels: an 801-wide screen centres at 400.5.
        /// </summary>
        public Vector2 ScreenCenter
        {
            get { return new Vector2(Width / 2f, Height / 2f); }
        }

        public int ScreenWidth
        {
            get { return Width; }
        }

        public int ScreenHeight
        {
            get { return Height; }
        }


        /// <summary>
        /// World-space size of the visible area, the screen size divided by zoom: 800x600 at Zoom 2
        /// shows 400x300.
        /// </summary>
        public Vector2 CurrentSize
        {
            get
            {
                return new Vector2(Width, Height) * (1.0f / _zoom);
            }
        }

        public Vector2 MinPosition { get; set; }
        public Vector2 MaxPosition { get; set; }
        public float MaxRotation { get; set; }
        public float MinRotation { get; set; }
        public float MaxZoom { get; set; }
        public float MinZoom { get; set; }

        /// <summary>
        /// Only an exact zero duration sets the value at once through the clamping setter. Any
        /// other duration records the easing start and lets Update carry the value to the target
        /// over TimeInSeconds.
        /// </summary>
        public void SetTargetZoom(float target, float TimeInSeconds)
        {
            if (TimeInSeconds == 0.0f)
            {
                Zoom = target;
                TargetZoom = target;
                return;
            }
            StartZoomPosition = Zoom;
            TargetZoom = target;
            CurrentZoomTime = 0;
            EndZoomTime = TimeInSeconds;
        }
        public void SetTargetPosition(Vector2 targetPosition, float TimeInSeconds)
        {
            if (TimeInSeconds == 0.0f)
            {
                Position = targetPosition;
                TargetPosition = targetPosition;
                return;
            }
            StartMovePosition = Position;
            TargetPosition = targetPosition;
            CurrentMoveTime = 0;
            EndMoveTime = TimeInSeconds;
        }

        public void SetTargetRotation(float target, float TimeInSeconds)
        {
            if (TimeInSeconds == 0.0f)
            {
                Rotation = target;
                TargetRotation = target;
                return;
            }
            StartRotationPosition = Rotation;
            TargetRotation = target;
            CurrentRotationTime = 0;
            EndRotationTime = TimeInSeconds;
        }

        /// <summary>
        /// Relative, instant change through the zero-duration path; ZoomCamera and RotateCamera
        /// work the same way.
        /// </summary>
        public void MoveCamera(Vector2 target)
        {
            SetTargetPosition(Position + target, 0f);
        }

        public void ZoomCamera(float amount)
        {
            SetTargetZoom(Zoom + amount, 0f);
        }

        public void RotateCamera(float amount)
        {
            SetTargetRotation(Rotation + amount, 0f);
        }

        public Vector2 Offset;
        /// <summary>
        /// Passes top and bottom to CreateOrthographicOffCenter in its bottom, top order, then
        /// notifies listeners.
        /// </summary>
        public void CreateProjection(int left, int right, int top, int bottom, int near, int far)
        {
            Projection = Matrix.CreateOrthographicOffCenter(left, right, bottom, top, near, far);
            if (ProjectionUpdated != null)
                ProjectionUpdated();
        }

        /// <summary>
        /// Writes the backing fields directly, so all limits and values are in place before a
        /// single Resize rather than clamping and rebuilding View per assignment. Offset must be
        /// set before Resize because the Position getter subtracts it.
        /// </summary>
        public void ResetCamera()
        {
            MinZoom = 1f;
            MaxZoom = 50f;
            MinRotation = -MathHelper.PiOver2;
            MaxRotation = MathHelper.PiOver2;
            MaxPosition = new Vector2(1000.0f, 1000.0f);
            MinPosition = new Vector2(-1000.0f, -1000.0f);

            TargetPosition = new Vector2(0.0f, 0.0f);
            TargetRotation = 0;
            TargetZoom = 1.0f;

            _zoom = 1.0f;
            // The stored position carries Offset, so Position reads zero.
            _position = ScreenCenter;
            _rotation = 0.0f;

            Offset = ScreenCenter;

            Resize();
        }

        /// <summary>
        /// Narrows the limits to zoom 0.5..2 and a position within half a screen each way, and
        /// eases position, rotation and zoom home over one second from where they are now.
        /// </summary>
        public void SmoothResetCamera()
        {
            MinZoom = 0.5f;
            MaxZoom = 2f;
            MinRotation = -MathHelper.PiOver2;
            MaxRotation = MathHelper.PiOver2;
            MaxPosition = new Vector2(ScreenWidth/2, ScreenHeight/2);
            MinPosition = new Vector2(-ScreenWidth/2, -ScreenHeight/2);

            SetTargetPosition(Vector2.Zero, 1f);
            SetTargetRotation(0, 1f);
            SetTargetZoom(1.0f, 1f);

            Offset = ScreenCenter;
        }

        /// <summary>
        /// XNA multiplies row vectors left to right, so a world point is first shifted so the
        /// camera position sits at the origin, then rotated, scaled by Zoom, and finally moved by
        /// ScreenCenter.
        /// </summary>
        private void Resize()
        {
            View =
                Matrix.CreateTranslation(new Vector3(-Position, 0.0f)) *
                Matrix.CreateRotationZ(Rotation) *
                Matrix.CreateScale(new Vector3(Zoom)) *
                Matrix.CreateTranslation(new Vector3(ScreenCenter, 0));

            if (ViewUpdated != null)
                ViewUpdated();
        }

        /// <summary>
        /// All three timers advance every frame, even when idle. MathHelper.SmoothStep clamps the
        /// ratio to 0..1, so once time passes the duration the result is the target itself; halfway
        /// through a 1 s move from 0 to 100 gives 50.
        /// </summary>
        public void Update(GameTime gametime)
        {
            CurrentZoomTime += (float)gametime.ElapsedGameTime.TotalSeconds;
            CurrentRotationTime += (float)gametime.ElapsedGameTime.TotalSeconds;
            CurrentMoveTime += (float)gametime.ElapsedGameTime.TotalSeconds;

            if (Position != TargetPosition)
            {
                Vector2 temp = Vector2.Zero;
                temp.X = MathHelper.SmoothStep(StartMovePosition.X, TargetPosition.X, CurrentMoveTime / EndMoveTime);
                temp.Y = MathHelper.SmoothStep(StartMovePosition.Y, TargetPosition.Y, CurrentMoveTime / EndMoveTime);
                Position = temp;
            }

            if (Zoom != TargetZoom)
            {
                Zoom = MathHelper.SmoothStep(StartZoomPosition, TargetZoom, CurrentZoomTime / EndZoomTime);
            }

            if (Rotation != TargetRotation)
            {
                Rotation = MathHelper.SmoothStep(StartRotationPosition, TargetRotation, CurrentRotationTime / EndRotationTime);
            }
        }

        /// <summary>
        /// Axis-aligned test around Position, edges inclusive and rotation not considered: at
        /// 800x600 and Zoom 2, points within 200 units in x and 150 in y count.
        /// </summary>
        public bool IsInView(Vector2 vec)
        {
            if (vec.X < Position.X - CurrentSize.X / 2) return false;
            if (vec.X > Position.X + CurrentSize.X / 2) return false;
            if (vec.Y < Position.Y - CurrentSize.Y / 2) return false;
            if (vec.Y > Position.Y + CurrentSize.Y / 2) return false;

            return true;
        }

        /// <summary>
        /// The same box as IsInView, passed as min Y, min X, max Y, max X.
        /// </summary>
        public FRect GetVisibleRectangle()
        {
            return new FRect(
                (Position.Y - CurrentSize.Y / 2), (Position.X - CurrentSize.X / 2),
                (Position.Y + CurrentSize.Y / 2), (Position.X + CurrentSize.X / 2));
        }

        /// <summary>
        /// Offset is added here before unprojecting and subtracted in ConvertWorldToScreen after
        /// projecting, so the two conversions undo each other.
        /// </summary>
        public Vector2 ConvertScreenToWorld(Vector2 location)
        {
            //https://gamedev.stackexchange.com/a/202565
            var temp = new Vector3(location + Offset, 0);
            // An identity world matrix means only View and Projection shape the mapping.
            temp = _graphics.Viewport.Unproject(temp, Projection, View, Matrix.Identity);
            return new Vector2(temp.X, temp.Y);
        }


        public Vector2 ConvertWorldToScreen(Vector2 location)
        {
            var temp = new Vector3(location, 0);
            temp = _graphics.Viewport.Project(temp, Projection, View, Matrix.Identity);
            return (new Vector2(temp.X, temp.Y) - Offset);
        }
    }
}
