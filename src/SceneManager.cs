/*
 * Plays a timed scene. Add queues objects, and the next Update that runs moves them into the live
 * list. Each frame, every live object gets the scene's elapsed milliseconds and sets its own state
 * from them. Start and Pause gate both updating and drawing. Once the clock passes the end time,
 * the scene stops itself and Draw shows nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace PlainSight
{
    public class SceneManager
    {
        private List<SceneObject> SceneObjects;
        private List<SceneObject> SceneObjectsToAdd;
        private List<SceneObject> SceneObjectsToRemove;
        private int StartTime;
        private int EndTime;
        /// <summary>
        /// Milliseconds the scene has run for; it only advances while running, so pausing freezes
        /// it.
        /// </summary>
        private int CurrentTime;
        private bool _running;

        public bool Running { get { return _running; } }

        public SceneManager(int start, int end)
        {
            SceneObjects = new List<SceneObject>();
            SceneObjectsToAdd = new List<SceneObject>();
            SceneObjectsToRemove = new List<SceneObject>();
            StartTime = start;
            EndTime = end;
            CurrentTime = 0;
        }

        public void Start() { _running = true; }
        public void Pause() { _running = false; }

        public void Add(SceneObject s) { SceneObjectsToAdd.Add(s); }

        public void Update(GameTime gameTime)
        {
            if (_running)
            {
                CurrentTime += gameTime.ElapsedGameTime.Milliseconds;

                // Queued objects join before the update loop below, so an object added this frame
                // is updated before it is first drawn.
                foreach (var s in SceneObjectsToAdd)
                {
                    SceneObjects.Add(s);
                }
                SceneObjectsToAdd.Clear();

                foreach (var s in SceneObjects)
                {
                    s.Update(CurrentTime);
                }

                if (CurrentTime > EndTime)
                {
                    _running = false;
                }
            }
        }

        public void Draw(SpriteBatch sb)
        {
            if (_running)
            {
                foreach (var s in SceneObjects)
                {
                    s.Draw(sb);
                }
            }
        }
    }
}
