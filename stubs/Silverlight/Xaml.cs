// Stand-in for Silverlight 5's XAML loader behind Application.LoadComponent; not Silverlight.
// It creates the elements that have an x:Name or an event attribute, registers the named ones for FindName and hooks
// the events to the component's handlers; it builds no visual tree and sets no other attribute. Keyed resources of the
// root's "<X.Resources>" go to the component's Resources.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
	internal static class XamlLoader
	{
		private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
		private const BindingFlags OwnMethods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
		private static readonly string[] PresentationNamespaces = { "System.Windows.Controls", "System.Windows.Media", "System.Windows" };

		internal static void Load(object component, Uri resourceLocator)
		{
			string locator = resourceLocator.OriginalString;
			int split = locator.IndexOf(";component/", StringComparison.Ordinal);
			if (split < 0)
				throw new ArgumentException("Not a component URI: " + locator, "resourceLocator");
			string assemblyName = locator.Substring(0, split).TrimStart('/'), path = locator.Substring(split + 11);
			Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName) ?? component.GetType().Assembly;
			string resource = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, path, StringComparison.OrdinalIgnoreCase));
			if (resource == null)
				throw new ArgumentException("No XAML resource " + locator, "resourceLocator");
			XElement root;
			using (var stream = assembly.GetManifestResourceStream(resource))
				root = XElement.Load(stream);
			hookEvents(component, component, root);
			foreach (XElement child in root.Elements())
				visit(component, child, true);
		}

		private static void visit(object component, XElement element, bool underRoot)
		{
			if (element.Name.LocalName.Contains('.')) {
				if (underRoot && element.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal))
					loadResources(component, element);
				else
					foreach (XElement child in element.Elements())
						visit(component, child, false);
				return;
			}
			string name = (string)element.Attribute(X + "Name");
			Type type = resolve(element.Name);
			if (type == null) {
				if (name != null || element.Attributes().Any(a => component.GetType().GetMethods(OwnMethods).Any(m => m.Name == a.Value)))
					throw new InvalidOperationException("Unknown XAML element " + element.Name);
			} else if (name != null || element.Attributes().Any(a => type.GetEvent(a.Name.LocalName) != null)) {
				object instance = Activator.CreateInstance(type);
				if (name != null)
					(component as FrameworkElement)?.RegisterName(name, instance);
				hookEvents(component, instance, element);
			}
			foreach (XElement child in element.Elements())
				visit(component, child, false);
		}

		private static void hookEvents(object component, object target, XElement element)
		{
			foreach (XAttribute attribute in element.Attributes()) {
				EventInfo info = attribute.Name.Namespace == XNamespace.None ? target.GetType().GetEvent(attribute.Name.LocalName) : null;
				if (info == null)
					continue;
				MethodInfo handler = findHandler(component, attribute.Value);
				if (handler == null)
					throw new InvalidOperationException("No handler " + attribute.Value + " on " + component.GetType());
				info.AddEventHandler(target, Delegate.CreateDelegate(info.EventHandlerType, component, handler));
			}
		}

		private static MethodInfo findHandler(object component, string name)
		{
			for (Type type = component.GetType(); type != null; type = type.BaseType) {
				MethodInfo method = type.GetMethods(OwnMethods).FirstOrDefault(m => m.Name == name);
				if (method != null)
					return method;
			}
			return null;
		}

		private static void loadResources(object component, XElement resources)
		{
			// Only an Application component receives resources, and for any other component they
			// are skipped, whereas Silverlight also fills the Resources of a UserControl.
			ResourceDictionary dictionary = (component as Application)?.Resources;
			foreach (XElement element in resources.Elements()) {
				string key = (string)element.Attribute(X + "Key");
				Type type = resolve(element.Name);
				if (key == null || dictionary == null)
					continue;
				if (type == null)
					throw new InvalidOperationException("Unknown XAML element " + element.Name);
				object value = Activator.CreateInstance(type);
				if (value is SolidColorBrush brush)
					brush.Color = parseColor((string)element.Attribute("Color"));
				dictionary[key] = value;
			}
		}

		private static Type resolve(XName name)
		{
			if (name.NamespaceName == Presentation)
				return PresentationNamespaces.Select(n => typeof(Application).Assembly.GetType(n + "." + name.LocalName)).FirstOrDefault(t => t != null);
			if (!name.NamespaceName.StartsWith("clr-namespace:", StringComparison.Ordinal))
				return null;
			string fullName = name.NamespaceName.Substring(14).Split(';')[0] + "." + name.LocalName;
			return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
		}

		private static Color parseColor(string text)
		{
			// Only the "#AARRGGBB" form reads as in Silverlight: a six-digit "#RRGGBB" gives alpha
			// 0 here, where Silverlight makes the color opaque.
			uint value = uint.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			return Color.FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
		}
	}
}
