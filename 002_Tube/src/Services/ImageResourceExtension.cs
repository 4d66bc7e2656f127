/*
 * XAML markup extension that turns its Source text into an embedded-resource image, or null when
 * Source is unset.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tube.Services {
	[ContentProperty(nameof(Source))]
	public class ImageResourceExtension : IMarkupExtension {
		public string Source { get; set; }


		public object ProvideValue(IServiceProvider serviceProvider) {
			if (Source == null) {
				return null;
			}

			return ImageSource.FromResource(Source, (System.Reflection.Assembly)null);
		}
	}
}
