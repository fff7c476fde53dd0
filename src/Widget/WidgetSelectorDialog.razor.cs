/*
 * Lets the user pick a widget type in a dialog. On first initialization it scans the DLLs beside
 * the executing assembly for concrete BaseWidget subclasses and keys them by their WidgetName
 * field. OK closes the dialog with the chosen Type. SelectWidgetAsync shows the dialog and returns
 * that Type, or null when the dialog is cancelled.
 */
using Framework.Utils;

using Microsoft.AspNetCore.Components;

using MudBlazor;

using System.Net.Http.Json;
using System.Reflection;

namespace Solvolia.Widget
{
    public partial class WidgetSelectorDialog
    {
        /// <summary>
        /// Static, so the scan runs once per process and all dialog instances share its result. It is
        /// set only once filled.
        /// </summary>
        static Dictionary<string, Type> _widgets;
        [CascadingParameter]
        IMudDialogInstance MudDialog { get; set; }

        object _sel;

        protected override void OnInitialized()
        {
            if (_widgets == null)
            {
                var widgets = new Dictionary<string, Type>();

                //Scan all DLlS for Widgets
                var aDlls = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "*.dll");
                List<Type> lstTypes = new List<Type>();
                using (new AssyResolver())
                {
                    foreach (var sDll in aDlls)
                    {
                        //WE skip the most common ones
                        if (sDll.Contains("Microsoft.") ||
                        sDll.Contains("Serilog.") ||
                        sDll.Contains("System.") ||
                        sDll.Contains("MudBlazor"))
                            continue;

                        // A DLL that throws while loading or while its types are collected is
                        // skipped, so its widgets are not offered.
                        try
                        {
                            var assy = AssyCollector.GetAssy(sDll);
                            lstTypes.AddRange(
                                ClassCollector.Get<BaseWidget>(assy, x => !x.IsAbstract)
                            );
                        }
                        catch
                        {
                        }
                    }
                }
                foreach (Type type in lstTypes)
                {
                    // Each type must declare its own public static WidgetName field, because
                    // DeclaredOnly ignores inherited ones. Without it GetValue is called on null
                    // and throws, so _widgets stays null and the next dialog scans again.
                    var sname = (string)type.GetField(nameof(ProjDescriptionWidget.WidgetName), BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly).GetValue(null);
                    // When two types share a name, the later one overwrites the earlier.
                    widgets[sname] = type;
                }
                _widgets = widgets;
            }
            base.OnInitialized();
        }

        void OnCancel()
        {
            MudDialog.Close(DialogResult.Cancel());
        }
        void OnOK()
        {
            // _sel has to hold a KeyValuePair<string, Type>; with nothing selected, this unboxing
            // cast throws.
            var value = (KeyValuePair<string, Type>)_sel;
            MudDialog.Close(value.Value);
        }
    }
    public static class WidgetSelectorDialogEx
    {
        internal static async Task<Type> SelectWidgetAsync(this IDialogService dialogService)
        {
            var options = new DialogOptions
            {
                Position = DialogPosition.TopCenter,
            };

            var dlg = await dialogService.ShowAsync<WidgetSelectorDialog>(null, options);
            var dlgRes = await dlg.Result;

            // A null result or a cancel gives null; otherwise Data holds the Type that OnOK passed
            // to Close.
            if (dlgRes == null || dlgRes.Canceled)
                return null;
            return dlgRes.Data as Type;
        }
    }
}
