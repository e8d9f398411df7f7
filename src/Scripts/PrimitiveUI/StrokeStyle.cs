/*
 * Holds the colour, thickness and scale mode for a stroke, with one lazily created white default
 * that every caller shares.
 */
using UnityEngine;

namespace PrimitiveUI {
    public class StrokeStyle {

        public Color color;
        public float thickness;
        public StrokeScaleMode scaleMode;

        public StrokeStyle(Color color, float thickness, StrokeScaleMode scaleMode) {
            this.color = color;
            this.thickness = thickness;
            this.scaleMode = scaleMode;
        }

        private static StrokeStyle defaultStrokeStyleInstance;
        /// <summary>
        /// The first read builds the instance and later reads return that same object, so editing
        /// its fields changes the default everywhere.
        /// </summary>
        public static StrokeStyle defaultStrokeStyle {
            get {
                if (defaultStrokeStyleInstance == null)
                    defaultStrokeStyleInstance = new StrokeStyle(Color.white, 0.04f, StrokeScaleMode.Relative);
                return defaultStrokeStyleInstance;
            }
        }

    }
}
