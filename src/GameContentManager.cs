using System;
using Microsoft.Xna.Framework.Content;

namespace GemChase
{
    public class GameContentManager : ContentManager
    {
        public GameContentManager(IServiceProvider services, string root) : base(services, root) { }
    }
}
