// Stands in for the Windows Phone SDK's XAML loader (Application.LoadComponent): builds, from the
// XAML that the app embeds, the elements that this stand-in has, and passes over the rest.
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class Xaml
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        // The XAML of /MainPage.xaml, /MainPage.xaml?id=2 or /Calendr.Ui;component/MainPage.xaml.
        internal static XElement Read(Assembly assembly, Uri uri)
        {
            var stream = assembly.GetManifestResourceStream(Regex.Replace(uri.OriginalString, @"^/([^;/]*;component/)?|\?.*$", ""));
            return stream == null ? null : XElement.Load(stream);
        }

        internal static void Load(object component, Uri uri) => Fill(component, Read(component.GetType().Assembly, uri), component);

        private static void Fill(object target, XElement element, object component)
        {
            var type = target.GetType();
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName, value = attribute.Value;
                if (attribute.Name == X + "Name")
                    component.GetType().GetField(value, BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(component, target);
                else if (type.GetEvent(name) is EventInfo e)
                    e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, component, value));
                else if (type.GetProperty(name) is PropertyInfo p && p.CanWrite && !value.StartsWith("{"))
                    p.SetValue(target, p.PropertyType == typeof(Uri) ? new Uri(value, UriKind.RelativeOrAbsolute)
                        : p.PropertyType.IsEnum ? Enum.Parse(p.PropertyType, value)
                        : Convert.ChangeType(value, p.PropertyType, CultureInfo.InvariantCulture));
            }
            foreach (var child in element.Elements())
            {
                // A property element such as PhoneApplicationPage.ApplicationBar, else content.
                var property = child.Name.LocalName.Split('.');
                var p = property.Length > 1 ? type.GetProperty(property[1])
                    : type.GetProperty("Children") ?? type.GetProperty("Buttons") ?? type.GetProperty("Content");
                if (p == null)
                    continue;
                var items = property.Length > 1 ? child.Elements() : new[] { child };
                foreach (var item in items.Select(i => Create(i, component)).Where(i => i != null))
                {
                    if (p.GetValue(target) is IList list)
                        list.Add(item);
                    else
                        p.SetValue(target, item);
                }
            }
        }

        private static object Create(XElement element, object component)
        {
            var ns = element.Name.NamespaceName;
            var name = (ns.StartsWith("clr-namespace:") ? ns.Substring(14).Split(';')[0] : "System.Windows.Controls") + "." + element.Name.LocalName;
            // Silverlight's loader throws a XamlParseException for an element type it cannot
            // resolve, and it resolves {…} markup extensions. This stub drops an unknown element
            // together with everything inside it, and it leaves attributes that begin with {
            // unset.
            var type = typeof(Xaml).Assembly.GetType(name);
            if (type == null)
                return null;
            var item = Activator.CreateInstance(type);
            Fill(item, element, component);
            return item;
        }
    }
}
