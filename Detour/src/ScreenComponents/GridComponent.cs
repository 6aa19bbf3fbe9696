/*
 * Places each added child into a grid made of blocks, each HorizontalGroupCount columns wide and
 * CountVertical rows tall, and stores its pixel offset and grid cell on the child. GridXYToIdx
 * reverses that placement, and the four navigation overrides use it to move focus one cell up,
 * down, left or right.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Detour.GamePlay;

using Detour.Achievements;

namespace Detour.ScreenComponents
{
    // Lays out its children in a grid
    public class GridComponent : ScreenComponent
    {
        public GridComponent(ScreenComponent parent) : base(parent)
        { }

        public override string ToString()
        {
            return "Grid: " + CountHorizontal + " by " + CountVertical;
        }

        public            int        CountHorizontal     =  9;
        public            int        CountVertical       =  3;
        public            int        HorizontalGroupCount = 3;

        public            int        HGap                = 30;
        public            int        VGap                = 30;

        public            int        HGapExtra           = 20;

        public bool GroupByMetaColumns = true;

        public override void Layout()
        {
            
            base.Layout();
        }

		public override void Add( ScreenComponent child )
		{
			base.Add( child );   
    
            // The child was just appended, so its index is the last one, and blocks fill row by
            // row. With the defaults (3 columns, 3 rows), index 10 lands in block 1 at column 4,
            // row 0.
            int childIndex = Children.Count - 1;

            int itemsPerBlock = HorizontalGroupCount * CountVertical;
            int blockIndex = childIndex / itemsPerBlock;
            int x    = blockIndex * HorizontalGroupCount + childIndex % HorizontalGroupCount;
            int y    = (childIndex / HorizontalGroupCount) % CountVertical;

            // Each block boundary adds HGapExtra, so index 10 sits at X = 4*30 + 1*20 = 140 and Y
            // = 0.
            child.X = x * HGap + blockIndex * HGapExtra;
            child.Y = y * VGap;

            child.GridX = x;
            child.GridY = y;
            child.GridIdx = childIndex;
            
		}

        public int GridXYToIdx(int x, int y)
        {
            int itemsPerBlock = HorizontalGroupCount * CountVertical;

            // Reverses Add's placement: cell (4, 0) gives 9*1 + 0*3 + 1 = 10.
            int childIndex = itemsPerBlock * ( x / HorizontalGroupCount) + y * HorizontalGroupCount + (x % HorizontalGroupCount);
            
            return childIndex;

        }

        private void NavDelta( int dx, int dy ) 
        {
            int x = 0;
            int y = 0;

            if(Children.Count == 0)
            {
                return;
            }

            // With nothing focused, x and y stay at 0 and the delta is ignored, so navigation
            // starts at the first child.
            ScreenComponent selCom = GetFocusItem();

            if( selCom != null )
            {
                x = selCom.GridX + dx;
                y = selCom.GridY + dy;
            }

            if (x < 0)
            {
                return;
            }

            // An index outside the children, or a child that cannot take focus, leaves focus
            // unchanged.
            int idx = GridXYToIdx(x, y);
            if (idx >= 0 && idx < Children.Count && Children[idx].CanTakeFocus())
            {
                Children[idx].TakeFocus();
            }
            
        }

        public override void NavNext()
        {
            // Next and Prev step between rows, while the Meta variants step between columns.
            NavDelta( 0, 1 );
        }

        public override  void NavPrev()
        {
            NavDelta( 0, -1 );
        }

        public override void NavMetaNext()
        {
            NavDelta( 1,  0 );
        }

        public override void NavMetaPrev()
        {
            NavDelta( -1,  0 );
        }
    }
}
