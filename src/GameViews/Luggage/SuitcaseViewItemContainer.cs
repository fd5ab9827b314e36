using Game.Luggage;
using GameViews.Market;
using UnityEngine;

namespace GameViews.Luggage
{
    public class SuitcaseViewItemContainer : MarketLuggageViewRectTransformUIBase
    {
        /// <summary>
        /// Size of an item at scale 1, used to find the item scale.
        /// </summary>
        public Vector2 defaultItemSize = new Vector2(120, 100);
        public Vector2 itemBlockSize;
        public float itemScaleFactor;

        public Vector2 scaledItemBlockSize; //item block size which would be if i set the scale to 1.
        public float scaledItemScaleFactor;

        public void CalculateItemScale()
        {
            // The suitcase holds a grid 4 blocks wide and 2 high, measured in world units.
            itemBlockSize = new Vector2(
                rectTransform.GetWidth() * rectTransform.lossyScale.x / 4f,
                rectTransform.GetHeight() * rectTransform.lossyScale.y / 2f
            );

            // Picks the smaller ratio so an item fits its block both ways. Example: a 240 by 100
            // block gives min(2, 1) = 1.
            itemScaleFactor = Mathf.Min(itemBlockSize.x / defaultItemSize.x, itemBlockSize.y / defaultItemSize.y);

            scaledItemBlockSize = new Vector2(
                itemBlockSize.x / this.transform.lossyScale.x,
                itemBlockSize.y / this.transform.lossyScale.y
            );

            // Divides by x scale only, so a container scaled unevenly on x and y gets items sized
            // by x.
            scaledItemScaleFactor = itemScaleFactor / this.transform.lossyScale.x;
        }

        // LOGIC FOR DROPPING STUFF

        public Vector2 ItemToWorldPosition(InventoryItem item)
        {
            var pos = SuitcasePositionToWorldPosition(item.position);

            //item block refers to the reserved square for each item. 
            //this offset puts the item view in the top left corner item block.
            pos += new Vector2(-itemBlockSize.x * 0.5f, itemBlockSize.y * 0.5f);

            //this offset puts the item view in the center of item block.
            pos += new Vector2(itemBlockSize.x * item.item.stats.size, -itemBlockSize.y) * 0.5f;

            return pos;
        }

        public Vector2 ItemToLocalPosition(InventoryItem item)
        {
            return SuitcasePositionToLocalPosition(item.position);
        }


        public Vector2 SuitcasePositionToWorldPosition(SuitcasePosition suitcasePosition)
        {
            return SuitcasePositionToLocalPosition(suitcasePosition) + (Vector2)rectTransform.position;
        }

        public Vector2 SuitcasePositionToLocalPosition(SuitcasePosition suitcasePosition)
        {
            //multiply suitcase position with reserved size per item
            var position = new Vector2(suitcasePosition.x * scaledItemBlockSize.x, -suitcasePosition.y * scaledItemBlockSize.y);

            //this offset should align it with the suitcase itemcontainer background
            position -= new Vector2(rectTransform.GetWidth() * 0.5f, -rectTransform.GetHeight() * 0.5f);

            //this offset puts the item view in the center of item block.
            position -= new Vector2(-scaledItemBlockSize.x * 0.5f, scaledItemBlockSize.y * 0.5f);

            return position;
        }

        public Vector2 TransformWorldPositionToSuitcasePosition(Vector2 position)
        {
            //shift it relative to the suitcase's center
            var relativeToCenterOfSuitcase = position - (Vector2)rectTransform.position;

            return TransformLocalPositionToSuitcasePosition(relativeToCenterOfSuitcase);
        }

        public Vector2 TransformLocalPositionToSuitcasePosition(Vector2 localPosition)
        {
            //shift it to reposition it to 0,0 at the top left corner
            localPosition += new Vector2(
                rectTransform.GetWidth() * rectTransform.lossyScale.x * 0.5f,
                rectTransform.GetHeight() * rectTransform.lossyScale.y * 0.5f
            );

            //this offset puts the item view in the center of item block.
            localPosition += new Vector2(-itemBlockSize.x * 0.5f, itemBlockSize.y * 0.5f);

            // Results are in block units with y counted from the other edge, hence the 2 - ...,
            // matching the 2-row grid; values may be fractional or outside 0 to 2.
            return new Vector2(localPosition.x / itemBlockSize.x, 2f - localPosition.y / itemBlockSize.y);
        }

        public Vector2 SuitcasePositionToScreenPosition(SuitcasePosition suitcasePosition)
        {
            var position = new Vector2(rectTransform.position.x, rectTransform.position.y);
            position -= new Vector2(
                rectTransform.GetWidth() * rectTransform.lossyScale.x * 0.5f,
                rectTransform.GetHeight() * rectTransform.lossyScale.y * 0.5f
            );

            position += Vector2.Scale((Vector2)suitcasePosition, itemBlockSize);

            return position;
        }

        public Vector2 SuitcasePositionToGUIScreenPosition(SuitcasePosition suitcasePosition)
        {
            // GUI space has y growing downward, so y is flipped against the screen height.
            var position = new Vector2(rectTransform.position.x, Screen.height - rectTransform.position.y);
            position -= new Vector2(
                rectTransform.GetWidth() * rectTransform.lossyScale.x * 0.5f,
                rectTransform.GetHeight() * rectTransform.lossyScale.y * 0.5f
            );

            position += Vector2.Scale((Vector2)suitcasePosition, itemBlockSize);

            return position;
        }
    }
}
