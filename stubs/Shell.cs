// Stand-in for the AlveFen WPF shell (AlveFen.Common.Shell), written from the product's calls; not the maker's code.
// The window is not rebuilt: a console loop reads one action per line and prints what the window would show.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AlveFen.Common.App;
using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;
using AlveFen.Common.Mvc;
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;

namespace AlveFen.Common.Shell
{
    public class ShellWindow : IUIMediator, IGphOutput
    {
        const string Actions = @"Actions, one per line:
  CmdXxx                      run a command of the main window by its key (see below)
  press X Y | move X Y | release X Y | click X Y
                              mouse on the plot graphics at plot coordinates (click = press and release)
  rclick X Y                  right click: selects the shape there and lists its context commands
  select PATH/SET N           select item N of a set (e.g. select Objects 1, select Layers/1/Calculations 1)
  set PATH FIELD VALUE        set a field (e.g. set Objects/1 Depth 2, set .. UnitSettings.ScaleRaster 5)
  run PATH FIELD              run the command a field holds (e.g. run Layers/1/Calculations/1/Steps/1 CmdCalculationStepNew)
  page N                      show project page N
  close                       the close button of the current project page
  recent [N]                  list the recent documents, or open number N
  help | exit
PATH is . (the page shown), .. (the project page) or SET/N/SET/N... from the page shown.
Dialogs: a path for open/save (empty = cancel); yes, no or cancel for a question. End of input = exit.";

        readonly TextReader input;
        readonly TextWriter output;
        Dictionary<string, string> strings;
        MvcViewModel main;
        MvcCommandSets commands;
        string indent = "";

        public ShellWindow(TextReader input, TextWriter output) { this.input = input; this.output = output; }

        public bool Exited { get; private set; }
        MvcViewModel Page => main.GetChildren("SelectedPages").FirstOrDefault();
        MvcViewModel View => ((dynamic)Page)?.Navigation?.Current;
        GphObjectSet Graphics => View?.GetType().GetProperty("Graphics")?.GetValue(View) as GphObjectSet;
        GphScale Scale => View?.GetType().GetProperty("Scale")?.GetValue(View) as GphScale;

        public void Attach(MvcViewModel main, MvcCommandSets commands) { this.main = main; this.commands = commands; }

        /// <summary>Shows the window and runs the user's actions until exit or end of input.</summary>
        public void Run(MvcViewModel main, MvcCommandSets commands)
        {
            Attach(main, commands);
            Print();
            string line;
            while (!Exited && (line = input.ReadLine()) != null) Do(line);
            if (!Exited) ApplicationExit();
        }

        /// <summary>Does one action, then prints the window.</summary>
        public void Do(string line)
        {
            var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            output.WriteLine("> " + line.Trim());
            try { Act(w); }
            catch (Exception e) when (!(e is OutOfMemoryException)) { ShowMessage("error: " + e.Message); }
            UIDispatcher.GetInstance().DoEvents();
            if (!Exited) Print();
        }

        void Act(string[] w)
        {
            DoublePoint At(int i) => new DoublePoint(double.Parse(w[i], CultureInfo.InvariantCulture), double.Parse(w[i + 1], CultureInfo.InvariantCulture));
            switch (w[0])
            {
                case "help": ShowHelp(); break;
                case "exit": ApplicationExit(); break;
                case "press": Graphics.Press(At(1), Scale); break;
                case "move": Graphics.Move(At(1)); break;
                case "release": Graphics.Release(At(1)); break;
                case "click": Graphics.Press(At(1), Scale); Graphics.Release(At(1)); break;
                case "rclick":
                    foreach (var c in Graphics.ContextCommands(At(1), Scale)) output.WriteLine($"  context command {c.Key}{(c.IsEnabled ? "" : " (not available)")}");
                    break;
                case "select":
                    var owner = Resolve(w[1].Contains('/') ? w[1].Substring(0, w[1].LastIndexOf('/')) : ".");
                    owner.MvcContext.Select(owner.GetChildren(w[1].Split('/').Last())[int.Parse(w[2]) - 1].Observable);
                    break;
                case "set": Resolve(w[1]).SetField(w[2], string.Join(" ", w.Skip(3))); break;
                case "run": Execute(Resolve(w[1]).GetField(w[2]) as MvcCommand, w[2]); break;
                case "page": main.MvcContext.Select(main.GetChildren("Pages")[int.Parse(w[1]) - 1].Observable); break;
                case "close":
                    var close = (RichCommand)commands.Find("CmdPageClose");
                    close.TargetObject = Page;
                    try { Execute(close, "the close button"); } finally { close.TargetObject = null; }
                    break;
                case "recent":
                    var recent = RecentDocuments.GetInstance();
                    if (w.Length > 1) recent.Open(recent.Items[int.Parse(w[1]) - 1]);
                    else for (int i = 0; i < recent.Items.Count; i++) output.WriteLine($"  recent {i + 1}: {recent.Items[i]}");
                    break;
                default:
                    if (commands.Find(w[0]) is MvcCommand command) Execute(command, w[0]);
                    else ShowMessage($"unknown action {w[0]}; help lists the actions");
                    break;
            }
        }

        void Execute(MvcCommand command, string name)
        {
            if (command?.CanExecute() == true) command.Execute();
            else ShowMessage($"{name} is not available now.");
        }

        MvcViewModel Resolve(string path)
        {
            var vm = View;
            foreach (var s in path.Split('/').Select((s, i) => (s, i)))
                if (s.s == "..") vm = Page;
                else if (s.s != "." && s.i % 2 == 1) vm = vm.GetChildren(path.Split('/')[s.i - 1])[int.Parse(s.s) - 1];
            return vm;
        }

        #region printing
        public void Write(string line) => output.WriteLine(indent + line);

        void Print()
        {
            output.WriteLine("== ZONEmeter ==");
            var pages = main.GetChildren("Pages");
            for (int i = 0; i < pages.Count; i++) output.WriteLine($"page {i + 1}{(pages[i] == Page ? " (current)" : "")}: {Value(pages[i], "FileName")}");
            output.WriteLine("checked: " + string.Join(" ", commands.SelectMany(g => g.Value).Where(c => c.IsChecked).Select(c => c.Key)));
            if (Page == null) return;
            output.WriteLine("project page: " + Fields(Page));
            if (View == null) return;
            output.WriteLine($"{View.GetType().Name}: {Fields(View)}");
            PrintSets(View, "  ");
            if (View.GetField("TemplateFileName") is string template) PrintTemplate(template);
            indent = "  ";
            foreach (var g in View.GetType().GetProperties().Select(p => p.GetValue(View)).SelectMany(v => v is GphObject o ? new[] { o } : (v as IEnumerable<GphObject>) ?? new GphObject[0]).Distinct())
                g.Render(this);
            indent = "";
        }

        void PrintSets(MvcViewModel vm, string ind)
        {
            foreach (var name in vm.Sets.Keys.ToList())
            {
                var set = vm.GetChildren(name);
                if (name.StartsWith("Selected")) { output.WriteLine($"{ind}{name}: {string.Join(", ", set.Select(Ref))}"); continue; }
                output.WriteLine($"{ind}{name}:{(set.Count == 0 ? " none" : "")}");
                for (int i = 0; i < set.Count; i++)
                {
                    output.WriteLine($"{ind}  {i + 1}. {Fields(set[i])}");
                    PrintSets(set[i], ind + "    ");
                }
            }
        }

        string Fields(MvcViewModel vm) => string.Join(", ", vm.FieldNames.Where(f => !vm.Sets.ContainsKey(f)).Select(f => f + "=" + Value(vm, f)));

        static string Ref(MvcViewModel vm) => vm.Parent == null ? "?" : $"{vm.SetName}/{vm.Parent.GetChildren(vm.SetName).Items.IndexOf(vm) + 1}";

        static string Value(MvcViewModel vm, string field)
        {
            try { return Format(vm.GetField(field)); }
            catch (Exception e) { return "!" + (e.InnerException ?? e).Message; }
        }

        static string Format(object v) => v switch
        {
            null => "-",
            MvcViewModel vm => Ref(vm),
            MvcCommand c => c.Key,
            DataObject d => Format(d.GetType().GetProperty("Name")?.GetValue(d) ?? d.GetType().Name),
            IEnumerable<DoublePoint> p => GphObject.Join(p),
            string s => s,
            IEnumerable e => string.Join(" ", e.Cast<object>().Select(Format)),
            _ when v.GetType().Namespace.StartsWith("AlveFen.Product") && !v.GetType().IsEnum =>
                string.Join(" ", v.GetType().GetProperties().Select(p => $"{p.Name}={Format(p.GetValue(v))}")),
            _ => Meta.Format(v)
        };

        void PrintTemplate(string template)
        {
            string path = Path.Combine(ApplicationPath, template);
            if (!File.Exists(path)) { ShowMessage($"the page cannot be shown: {path} is missing."); return; }
            foreach (var line in Xaml(XDocument.Load(path).Root, View.GetField("PrintDataContext"))) output.WriteLine("  | " + line);
        }

        /// <summary>The lines a XAML view shows: TextBlock texts, horizontal StackPanels on one line, ItemsControl items.</summary>
        static IEnumerable<string> Xaml(XElement e, object data)
        {
            string Bind(string text)
            {
                if (!text.StartsWith("{Binding")) return text;
                string path = text.Substring(8).TrimEnd('}').Trim();
                return Format(path.Split('.', StringSplitOptions.RemoveEmptyEntries).Aggregate(data, Member));
            }
            if (e.Name.LocalName.Contains('.')) return Enumerable.Empty<string>();
            if (e.Attribute("Text") is XAttribute t) return new[] { Bind(t.Value) };
            if (e.Attribute("ItemsSource") is XAttribute s)
            {
                string path = s.Value.Substring(8).TrimEnd('}').Trim();
                var template = e.Descendants().First(d => d.Name.LocalName == "DataTemplate").Elements();
                return (path.Split('.').Aggregate(data, Member) as IEnumerable ?? new object[0]).Cast<object>()
                    .SelectMany(item => template.SelectMany(x => Xaml(x, item))).Select(l => "  " + l);
            }
            var lines = e.Elements().SelectMany(x => Xaml(x, data)).ToList();
            return (string)e.Attribute("Orientation") == "Horizontal" ? new[] { string.Join(" ", lines.Select(l => l.Trim())) } : lines;
        }

        static object Member(object o, string name) => o is MvcViewModel vm ? vm.GetField(name) : o?.GetType().GetProperty(name)?.GetValue(o);
        #endregion

        #region IUIMediator
        public string ApplicationPath => AppContext.BaseDirectory;

        public string GetResourceString(string key, string def = null)
        {
            strings ??= File.ReadAllLines(Path.Combine(ApplicationPath, "Resources", "Strings.txt"))
                .Where(l => l.Contains('=')).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
            return strings.TryGetValue(key, out var s) ? s : def ?? key;
        }

        public void RefreshAll() { }

        /// <summary>A console is always in front.</summary>
        public void ApplicationBringToFront() { }

        public void ShowHelp()
        {
            output.WriteLine(Actions);
            foreach (var group in commands) output.WriteLine($"  {group.Key}: {string.Join(" ", group.Value.Select(c => c.Key))}");
        }

        public void ShowMessage(string message) => output.WriteLine("! " + message);

        public void ApplicationExit()
        {
            var app = AppController.GetInstance();
            if (!app.CanShutdown()) return;
            app.Shutdown();
            Exited = true;
            output.WriteLine("ZONEmeter ends.");
        }

        string Ask(string question)
        {
            output.WriteLine("? " + question);
            return input.ReadLine()?.Trim();
        }

        /// <summary>A file dialog: asks for a path and answers it in full; empty is cancel.</summary>
        bool AskFile(string question, out string fileName)
        {
            fileName = Ask(question);
            if (string.IsNullOrEmpty(fileName)) return false;
            fileName = Path.GetFullPath(fileName);
            return true;
        }

        public bool OpenFile(string description, string extension, out string fileName) => AskFile($"Open {description} (*.{extension}): path?", out fileName);

        public bool SaveFile(string description, string extension, out string fileName) => AskFile($"Save {description} (*.{extension}): path?", out fileName);

        public bool ConfirmMessage(string title, string message, out bool cancel)
        {
            string answer = Ask($"{title}: {message} [yes/no/cancel]") ?? "no";
            cancel = answer != "yes" && answer != "no";
            return answer == "yes";
        }
        #endregion
    }
}
