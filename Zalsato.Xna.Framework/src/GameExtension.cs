namespace Zalsato.Xna.Framework
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Zalsato.Xna.Framework.GameState;

    public static class GameExtension
    {
        /// <summary>
        /// Tries to locate a game service of the desired type. Throws an error if
        /// the service is not found.
        /// </summary>
        /// <returns>If an error is thrown, return type will be null.</returns>
        public static T GetService<T>(this Game game) where T : class
        {
            return game.GetService<T>(true);
        }

        /// <summary>
        /// Tries to locate a game service of the desired type.
        /// </summary>
        /// <param name="throwError">Indicates if an error should be thrown if the service is not found.</param>
        /// <returns>Return type will be null if the service is not found and 
        /// <paramref name="throwError"/> is false</returns>
        public static T GetService<T>(this Game game, bool throwError) where T : class
        {
            T service = null;

            var gameState = game.Services.GetService(typeof (IInternalGameStateService)) as IInternalGameStateService;
            if (gameState != null && gameState.ActiveScreen != null)
            {
                service = gameState.ActiveScreen.Services.GetService(typeof(T)) as T;
                if (service != null)
                {
                    return service;
                }
            }

            service = game.Services.GetService(typeof (T)) as T;

            if (service == null)
            {
                if (throwError)
                {
                    throw new GameServiceNotFoundException(typeof (T));
                }
            }

            return service;
        }

        public static void AddService<T>(this Game game, object serviceInstance) where T : class
        {
            game.AddService<T>(serviceInstance, false);
        }

        public static void AddService<T>(this Game game, object serviceInstance, bool promote) where T : class
        {
            if (game.GetService<T>(false) != null)
            {
                throw new GameServiceAlreadyExistsException(typeof (T));
            }

            if (promote)
            {
                game.Services.AddService(typeof (T), serviceInstance);
            }
            else
            {            
                var gameState = game.Services.GetService(typeof(IInternalGameStateService)) as IInternalGameStateService;
                if (gameState != null && gameState.ActiveScreen != null)
                {
                    gameState.ActiveScreen.Services.AddService(typeof(T), serviceInstance);
                }
                else
                {                
                    game.Services.AddService(typeof(T), serviceInstance);
                }
            }
        }

        public static void RemoveService<T>(this Game game) where T : class
        {
            game.RemoveService<T>(false);
        }

        public static void RemoveService<T>(this Game game, bool promote) where T : class
        {            
            if (promote)
            {
                game.Services.RemoveService(typeof(T));
            }
            else
            {
                var gameState = game.Services.GetService(typeof(IInternalGameStateService)) as IInternalGameStateService;
                if (gameState != null && gameState.ActiveScreen != null)
                {
                    gameState.ActiveScreen.Services.RemoveService(typeof(T));
                }
                else
                {
                    game.Services.RemoveService(typeof(T));
                }
            }
        }

        public static ContentManager GetContent(this Game game)
        {
            return game.GetContent(true);
        }

        /// <summary>
        /// Returns the local ContentManager if <paramref name="promote"/> is false.
        /// </summary>
        /// <param name="game">The game.</param>
        /// <param name="promote">Determine whether the ContentManager to be retrieved is a local or
        /// global ContentManager. If false, it will reutrn the local ContentManager for
        /// the currently active GameScreen.</param>
        /// <returns></returns>
        public static ContentManager GetContent(this Game game, bool promote)
        {
            if (promote)
            {
                return game.Content;
            }

            var gameState = game.Services.GetService(typeof(IInternalGameStateService)) as IInternalGameStateService;                                
            if (gameState != null && gameState.ActiveScreen != null)
            {
                return gameState.ActiveScreen.Content;
            }
            
            return game.Content;
        }
    }
}
