/*
 * Gives the statue a single looping one-frame stand clip, kept in a static dictionary shared by
 * all statues, and sets its scale to 1.25.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    public class Statue : Character
    {
        public static Dictionary<string, Animation> StatueAnimations;
        public Statue()
        {
            // Rebuilds the table if absent or if its texture has been disposed.
            if (StatueAnimations == null || StatueAnimations["stand"].AnimationTexture.IsDisposed)
            {
                StatueAnimations = new Dictionary<string, Animation>();
                StatueAnimations.Add("stand", new Animation("Animations\\Statue", 1, 0, Animation.AnimationTypeEnum.Looping));
            }
            Scale = 1.25f;
            CharacterAnimations = StatueAnimations;
            CurrentAnimation = new AnimationInstance(CharacterAnimations["stand"], 0, 10f);
        }
    }
}
