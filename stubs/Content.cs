// Stand-in for XNA 3.1's ContentManager: there are no content files; Load<T>(name) gives a blank
// asset of type T named name, the same one each time that name is asked for.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        private Dictionary<string, object> assets = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider) { }

        public T Load<T>(string assetName) where T : new()
        {
            object asset;
            if (!assets.TryGetValue(assetName, out asset))
            {
                asset = new T();
                if (asset is GraphicsResource)
                    ((GraphicsResource)asset).Name = assetName;
                assets.Add(assetName, asset);
            }
            return (T)asset;
        }
    }
}
