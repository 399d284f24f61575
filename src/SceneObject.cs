/*
 * A sprite whose scale, rotation, tint and position each follow their own linear tween. Each tween
 * runs between a start and end value over a start-to-end window in scene milliseconds. Update
 * takes the scene clock and recomputes each property inside its window, and Draw renders the
 * current values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace PlainSight
{
    public class SceneObject
    {
        Texture2D texture;

        /// <summary>
        /// Each group of four fields defines one tween: the values at the window's ends, and times
        /// that are compared against the absolute clock passed to Update.
        /// </summary>
        public float ScaleStartValue;
        public float ScaleEndValue;
        public int ScaleStartTime;
        public int ScaleEndTime;

        public float RotationStartValue;
        public float RotationEndValue;
        public int RotationStartTime;
        public int RotationEndTime;

        public Vector2 PositionStartValue;
        public Vector2 PositionEndValue;
        public int PositionStartTime;
        public int PositionEndTime;

        public Color TintStartValue;
        public Color TintEndValue;
        public int TintStartTime;
        public int TintEndTime;

        public bool Alive;

        private Rectangle? SourceRectangle;

        private float _rotation;
        private float _scale;
        private Color _tint;
        private Vector2 _position;

        public SceneObject(Texture2D tex)
        {
            this.texture = tex;
            this.Alive = true;
            this.SourceRectangle = null;

            this._position = Vector2.Zero;
            this._tint = Color.White;
            this._scale = 1.0f;
            this._rotation = 0.0f;
        }

        public SceneObject(Texture2D tex, Rectangle sourceRect)
        {
            this.texture = tex;
            this.Alive = true;
            this.SourceRectangle = sourceRect;

            this._position = Vector2.Zero;
            this._tint = Color.White;
            this._rotation = 0.0f;
            this._scale = 1.0f;
        }

        /// <summary>
        /// Outside a window, a property keeps the value from its last in-window update, and before
        /// any window it keeps the constructor default. Example: scale 1 to 2 over 0 to 1000 ms
        /// gives 1.25 at ms 250.
        /// </summary>
        public void Update(int ms)
        {
            if (ScaleStartTime <= ms && ms <= ScaleEndTime)
            {
                _scale = MathHelper.Lerp(ScaleStartValue, ScaleEndValue, (ms - ScaleStartTime) / (float)(ScaleEndTime - ScaleStartTime));
            }
            if (RotationStartTime <= ms && ms <= RotationEndTime)
            {
                _rotation = MathHelper.Lerp(RotationStartValue, RotationEndValue, (ms - RotationStartTime) / (float)(RotationEndTime - RotationStartTime));
            }
            if (TintStartTime <= ms && ms <= TintEndTime)
            {
                _tint = Color.Lerp(TintStartValue, TintEndValue, (ms - TintStartTime) / (float)(TintEndTime - TintStartTime));
            }
            if (PositionStartTime <= ms && ms <= PositionEndTime)
            {
                _position = Vector2.Lerp(PositionStartValue, PositionEndValue, (ms - PositionStartTime) / (float)(PositionEndTime - PositionStartTime));
            }
        }

        public void Draw(SpriteBatch sb)
        {
            // The origin is Vector2.Zero, so rotation and scaling pivot on the sprite's top-left
            // corner; a null source rectangle draws the whole texture.
            sb.Draw(this.texture, this._position, this.SourceRectangle, this._tint, this._rotation, Vector2.Zero, this._scale
                , SpriteEffects.None, 0.0f);
        }
    }
}
