/*
 * Holds one object in the Data dependency property of a Freezable, so XAML can declare it as a
 * resource and bind to Data from elsewhere.
 */
using System.Windows;

namespace Prirarel.RalriVex.Core.ValidationRules {
	/// <summary>
	/// See https://stackoverflow.com/a/1092377
	/// </summary>
	public class BindingProxy : Freezable {
		/// <summary>
		/// Freezable calls this when it clones, so copies stay BindingProxy instances.
		/// </summary>
		protected override Freezable CreateInstanceCore() {
			return new BindingProxy();
		}

		public object Data {
			get { return GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}

		// Parameter access from data templates
		public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new PropertyMetadata(null));
	}
}
