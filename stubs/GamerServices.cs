// Stand-in for XNA's GamerServicesComponent (the Xbox sign-in service): a plain component.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
