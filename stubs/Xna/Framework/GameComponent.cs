// Stand-in for XNA 3.1: game components, their collection and the game's service container.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
	public interface IGameComponent
	{
		void Initialize();
	}

	public class GameComponent : IGameComponent
	{
		public GameComponent(Game game)
		{
			Game = game;
		}

		public Game Game { get; private set; }

		public virtual void Initialize()
		{
		}

		public virtual void Update(GameTime gameTime)
		{
		}
	}

	public class DrawableGameComponent : GameComponent
	{
		bool initialized;

		public DrawableGameComponent(Game game)
			: base(game)
		{
		}

		public GraphicsDevice GraphicsDevice
		{
			get { return Game.GraphicsDevice; }
		}

		public override void Initialize()
		{
			base.Initialize();
			// LoadContent runs on the first Initialize even when there is no graphics device; XNA
			// calls it only when a device exists, and throws if no graphics device service is
			// registered.
			if (!initialized)
				LoadContent();
			initialized = true;
		}

		public virtual void Draw(GameTime gameTime)
		{
		}

		protected virtual void LoadContent()
		{
		}
	}

	public class GameComponentCollection : Collection<IGameComponent>
	{
		internal Game Owner;

		/// <summary>A component added after the game started is initialised at once, as in XNA.</summary>
		protected override void InsertItem(int index, IGameComponent item)
		{
			// A component already in the collection can be added again here, where XNA throws
			// ArgumentException.
			base.InsertItem(index, item);
			if (Owner != null && Owner.IsInitialized)
				item.Initialize();
		}
	}

	public class GameServiceContainer : IServiceProvider
	{
		readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		public void AddService(Type type, object provider)
		{
			services.Add(type, provider);
		}

		public object GetService(Type serviceType)
		{
			object provider;
			services.TryGetValue(serviceType, out provider);
			return provider;
		}
	}
}
