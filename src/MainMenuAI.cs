/*
 * Adds nothing to AI, so it behaves exactly as the base class.
 */
namespace PlainSight
{
    public class MainMenuAI : AI
    {

    }
}
