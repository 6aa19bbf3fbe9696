/*
 * Keeps an ordered list of screen elements with no duplicates and passes draw and update calls to
 * each element in the order it was added. Add ignores an element already present and Remove
 * ignores one that is absent, so repeated calls are harmless.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Detour.Graphics;

namespace Detour.Screens.Elements
{
    public class ElementManager
    {
        /// <summary>
        /// Order of insertion is the draw order, so elements added later are drawn over earlier
        /// ones.
        /// </summary>
        List<Element> elements;

        //Main class
        public ElementManager()
        {
            elements = new List<Element>();
        }

        #region Accessors
        public Element this[int i]
        {
            get
            {
                return elements[i];
            }
            // Replaces the slot in place and, unlike Add, does not check whether the element is
            // already in the list.
            set
            {
                elements[i] = value;
            }
        }
        #endregion

        #region Public Methods
        public void Add(Element element)
        {
            if (elements.Contains(element) == true)
                return;

            elements.Add(element);
        }
        public void Remove(Element element)
        {
            if (elements.Contains(element) == false)
                return;

            elements.Remove(element);
        }

        public void Draw(SpriteBatch sb)
        {
            for (int i = 0; i < elements.Count; i++)
            {
                elements[i].Draw(sb);
            }
        }
        /// <summary>
        /// Delta is passed unchanged to each element; this class keeps no timing of its own.
        /// </summary>
        public void Update(float delta)
        {
            for (int i = 0; i < elements.Count; i++)
            {
                elements[i].Update(delta);
            }
        }
        #endregion
    }
}
