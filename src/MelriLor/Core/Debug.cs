/*
 * Static Assert and Break have empty bodies, so calling them has no effect.
 */
namespace MelriLor.Core
{
    internal class Debug
    {
		#region Construction
		public Debug ()
		{
		}

        public static void Assert(bool condition)
        {
        }

        public static void Break()
        {
        }
        #endregion
    }
}
