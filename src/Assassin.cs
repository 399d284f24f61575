using Microsoft.Xna.Framework;

namespace PlainSight
{
    // A player disguised as a crowd member: it takes the disguise's looks and stats, so it cannot
    // be told apart from that crowd type.
    public class Assassin : Character
    {
        public Assassin(Character disguise)
        {
            CharacterAnimations = disguise.CharacterAnimations;
            CurrentAnimation = disguise.CurrentAnimation;
            CharacterAttackFrame = disguise.CharacterAttackFrame;
            HitPoints = disguise.HitPoints;
            MaxHitPoints = disguise.MaxHitPoints;
            CharacterSpeed = disguise.CharacterSpeed;
            Scale = disguise.Scale;
        }
    }
}
