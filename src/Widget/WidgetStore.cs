/*
 * Serializable record of one placed widget: its id, type name, data dictionary and grid position.
 * Both Newtonsoft and System.Text.Json skip the resolved Type and the live WidgetItem.
 */
using Framework.Utils;

using Newtonsoft.Json.Serialization;

using System.Reflection;

namespace Solvolia.Widget
{
    public class WidgetStore
    {
        public int Id { get; set; }
        public string TypeName { get; set; }
        [Newtonsoft.Json.JsonIgnore][System.Text.Json.Serialization.JsonIgnore] public Type WidgetType {
            get
            {
                using (new AssyResolver(Assembly.GetExecutingAssembly()))
                {
                    // The assembly is taken to be the first dot-separated part of TypeName, so
                    // "Solvolia.Widget.Foo" is looked up as "Solvolia.Widget.Foo, Solvolia". If
                    // that type can't be resolved, an ArgumentNullException is thrown.
                    var assembly = TypeName.Split('.').FirstOrDefault();
                    var wType = Type.GetType(TypeName + ", " + assembly);
                    ArgumentNullException.ThrowIfNull(wType, nameof(wType));
                    return wType;
                }
            }
        } 
        [Newtonsoft.Json.JsonIgnore][System.Text.Json.Serialization.JsonIgnore] public WidgetItem? Item { get; set; } //Heavy, you might want to remove it before sending on the client

        public Dictionary<string, object> Data { get; set; } = new Dictionary<string, object>();

        public int PosCol { get; set; } = -1;
        public int PosRow { get; set; } = -1;
    }
}
