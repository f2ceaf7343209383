/*
 * Maps each stream overlay scale level to a fixed size, as extension methods on
 * ScreenStreamScaleType that can be called as scale.FontSize(). Every method follows the same
 * table from Normal down to ExtraSmall. An enum value not listed falls back to the Normal size.
 * Each element shrinks by its own steps, so the sizes do not keep a common ratio between levels.
 */
namespace ObreFen.WPF.Common
{
    public static class ScreanStreamScaleTypeToSizeConverter
    {
        /// <summary>
        /// Normal and Medium share 24, so only Small (22) and ExtraSmall (20) shrink the general
        /// text.
        /// </summary>
        public static double FontSize(this ScreenStreamScaleType scaleType)
        {
            switch (scaleType)
            {
                case ScreenStreamScaleType.Normal:
                    return 24;
                case ScreenStreamScaleType.Medium:
                    return 24;
                case ScreenStreamScaleType.Small:
                    return 22;
                case ScreenStreamScaleType.ExtraSmall:
                    return 20;
                default:
                    return 24;
            }
        }

        /// <summary>
        /// Number text is 4 above FontSize at Normal (28 vs 24) but only 2 above at the other
        /// levels, for example 22 vs 20 at ExtraSmall.
        /// </summary>
        public static double FontSizeNumber(this ScreenStreamScaleType scaleType)
        {
            switch (scaleType)
            {
                case ScreenStreamScaleType.Normal:
                    return 28;
                case ScreenStreamScaleType.Medium:
                    return 26;
                case ScreenStreamScaleType.Small:
                    return 24;
                case ScreenStreamScaleType.ExtraSmall:
                    return 22;
                default:
                    return 28;
            }
        }

        /// <summary>
        /// Rate text is the largest of the font sizes, always 2 above FontSizeNumber: 30, 28, 26,
        /// 24.
        /// </summary>
        public static double FontSizeRate(this ScreenStreamScaleType scaleType)
        {
            switch (scaleType)
            {
                case ScreenStreamScaleType.Normal:
                    return 30;
                case ScreenStreamScaleType.Medium:
                    return 28;
                case ScreenStreamScaleType.Small:
                    return 26;
                case ScreenStreamScaleType.ExtraSmall:
                    return 24;
                default:
                    return 30;
            }
        }

        /// <summary>
        /// This is the smallest font. It drops 2 from Normal to Medium and then 1 per level, from
        /// 16 down to 12.
        /// </summary>
        public static double FontSizeCurrentData(this ScreenStreamScaleType scaleType)
        {
            switch (scaleType)
            {
                case ScreenStreamScaleType.Normal:
                    return 16;
                case ScreenStreamScaleType.Medium:
                    return 14;
                case ScreenStreamScaleType.Small:
                    return 13;
                case ScreenStreamScaleType.ExtraSmall:
                    return 12;
                default:
                    return 16;
            }
        }

        /// <summary>
        /// Border height shrinks the most, from 70 to 33, which is less than half at ExtraSmall;
        /// the steps are 17, 12 and 8.
        /// </summary>
        public static double MainBorderHeight(this ScreenStreamScaleType scaleType)
        {
            switch (scaleType)
            {
                case ScreenStreamScaleType.Normal:
                    return 70;
                case ScreenStreamScaleType.Medium:
                    return 53;
                case ScreenStreamScaleType.Small:
                    return 41;
                case ScreenStreamScaleType.ExtraSmall:
                    return 33;
                default:
                    return 70;
            }
        }

        /// <summary>
        /// Weapon icon width drops an even 10 per level, from 100 to 70.
        /// </summary>
        public static double WeaponIconWidth(this ScreenStreamScaleType scaleType)
        {
            switch (scaleType)
            {
                case ScreenStreamScaleType.Normal:
                    return 100;
                case ScreenStreamScaleType.Medium:
                    return 90;
                case ScreenStreamScaleType.Small:
                    return 80;
                case ScreenStreamScaleType.ExtraSmall:
                    return 70;
                default:
                    return 100;
            }
        }

        /// <summary>
        /// Head icon width steps down by 10, 10, then 5: 60, 50, 40, 35.
        /// </summary>
        public static double HeadIconWidth(this ScreenStreamScaleType scaleType)
        {
            switch (scaleType)
            {
                case ScreenStreamScaleType.Normal:
                    return 60;
                case ScreenStreamScaleType.Medium:
                    return 50;
                case ScreenStreamScaleType.Small:
                    return 40;
                case ScreenStreamScaleType.ExtraSmall:
                    return 35;
                default:
                    return 60;
            }
        }

        /// <summary>
        /// Avatar width steps down by 10, 15, then 10: 70, 60, 45, 35. At ExtraSmall it equals
        /// HeadIconWidth.
        /// </summary>
        public static double PlayerAvatarWidth(this ScreenStreamScaleType scaleType)
        {
            switch (scaleType)
            {
                case ScreenStreamScaleType.Normal:
                    return 70;
                case ScreenStreamScaleType.Medium:
                    return 60;
                case ScreenStreamScaleType.Small:
                    return 45;
                case ScreenStreamScaleType.ExtraSmall:
                    return 35;
                default:
                    return 70;
            }
        }

        /// <summary>
        /// Margin steps down by 15, 10, 15, so at ExtraSmall it is a third of Normal (20 vs 60).
        /// </summary>
        public static double MainBorderMargin(this ScreenStreamScaleType scaleType)
        {
            switch (scaleType)
            {
                case ScreenStreamScaleType.Normal:
                    return 60;
                case ScreenStreamScaleType.Medium:
                    return 45;
                case ScreenStreamScaleType.Small:
                    return 35;
                case ScreenStreamScaleType.ExtraSmall:
                    return 20;
                default:
                    return 60;
            }
        }
    }
}
