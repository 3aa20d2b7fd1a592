/*
 * Describes a layout's size and head-position limits in a measurement unit. It can copy from
 * another instance, compare field by field, or produce a copy with pixel values at 300 per inch.
 */
namespace JALNENIX.Modules.User.Models
{
    public class TemplateLayoutModel
    {
		public string Name { get; set; }
        public int LayoutType { get; set; } = 2;
		public MeasurementType MeasurementTypeValue { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public double MaxHeadTop { get; set; }
		public double MinHeadTop { get; set; }
		public double MinHeadBottom { get; set; }
		public double MaxHeadBottom { get; set; }

		/// <summary>
		/// Overwrites every property of this instance in place, so existing references see the new
		/// values; a null model throws.
		/// </summary>
		public void Copy(TemplateLayoutModel model)
		{
			this.Name = model.Name;
			this.LayoutType = model.LayoutType;
			this.MeasurementTypeValue = model.MeasurementTypeValue;
			this.Width = model.Width;
			this.Height = model.Height;
			this.MaxHeadTop = model.MaxHeadTop;
			this.MinHeadTop = model.MinHeadTop;
			this.MinHeadBottom = model.MinHeadBottom;
			this.MaxHeadBottom = model.MaxHeadBottom;
		}

		public bool IsEqual(TemplateLayoutModel model)
		{
			if (!Equals(this.Name, model.Name))
			{
				// Null and empty names count as equal, so a null Name matches an empty one; any
				// other name mismatch fails.
				if (!string.IsNullOrEmpty(this.Name) || !string.IsNullOrEmpty(model.Name))
				{
					return false;
				}
			}

			if (this.LayoutType != model.LayoutType)
				return false;

			if (this.MeasurementTypeValue != model.MeasurementTypeValue)
				return false;

			// Doubles are compared exactly, so values that differ only by rounding compare as
			// unequal.
			if (this.Width != model.Width)
				return false;

			if (this.Height != model.Height)
				return false;

			if (this.MaxHeadTop != model.MaxHeadTop)
				return false;

			if (this.MinHeadTop != model.MinHeadTop)
				return false;

			if (this.MinHeadBottom != model.MinHeadBottom)
				return false;

			if (this.MaxHeadBottom != model.MaxHeadBottom)
				return false;

			return true;
		}

		public TemplateLayoutModel ConvertToPixels()
		{
			// The result keeps LayoutType 2 from the initializer, a null Name and the default
			// MeasurementTypeValue, not this instance's values.
			return new TemplateLayoutModel()
            {
                Width = GetPixelsValue(Width, MeasurementTypeValue),
                Height = GetPixelsValue(Height, MeasurementTypeValue),
                MaxHeadTop = GetPixelsValue(MaxHeadTop,MeasurementTypeValue),
                MinHeadTop = GetPixelsValue(MinHeadTop, MeasurementTypeValue),
                MinHeadBottom = GetPixelsValue(MinHeadBottom, MeasurementTypeValue),
                MaxHeadBottom = GetPixelsValue(MaxHeadBottom, MeasurementTypeValue)
            };
		}

		private double GetPixelsValue(double value, MeasurementType measurementType)
		{
			double conversionFactor = (measurementType == MeasurementType.Millimeter) ? 25.4 : 1d;
			// Millimeters become inches by dividing by 25.4, and any other unit is taken as
			// inches; the result is multiplied by 300 and truncated, so 35 mm gives 35 / 25.4 ×
			// 300 ≈ 413.4, stored as 413.
			return (int)((value / conversionFactor) * 300d);
		}
    }
}
