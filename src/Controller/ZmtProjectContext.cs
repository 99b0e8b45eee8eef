/*
 * Manages one open project document within the application's deploy context: it creates, opens,
 * saves and closes a ZmtProject, and keeps the shared selection consistent as the project, layers,
 * plot objects and calculations change. The context observes itself, so model notifications come
 * back through the four Update handlers, which select or unselect plots, layers and calculations.
 * Opening loads the XML, checks its format header, runs the file updates, deserializes, then shows
 * and selects the project, and saves it immediately if any update ran. Saving always writes the
 * expected format header. Static members enumerate all visible contexts in order to save, close or
 * find the selected one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AlveFen.Common.App;
using AlveFen.Common.Persistence.Xml;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Diagnostics;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Persistence.Xml;
using AlveFen.FFrx.Threading;
using AlveFen.Product.Zonemeter.Controller.Updates;
using AlveFen.Product.Zonemeter.Model;

namespace AlveFen.Product.Zonemeter.Controller
{
    public enum ZmtPlotMode { None, Move, InsertPolygon }

    public class ZmtProjectContext : MvcContext, IMvcObserver<ZmtProject>, IMvcObserver<ZmtPlotLayer>, IMvcObserver<ZmtPlotObject>, IMvcObserver<ZmtCalculation>
    {
        #region static members
        /// <summary>
        /// Shared by all contexts to name unsaved projects "new 1", "new 2" and so on; it is only
        /// ever incremented.
        /// </summary>
        static int newcount = 0;
        /// <summary>
        /// Built once from the app controller. It serves as the check when a file is opened and as
        /// the header when a file is saved.
        /// </summary>
        static readonly XDocumentEx.FFEFormat expectedFileFormat= new XDocumentEx.FFEFormat(ZmtAppController.GetInstance().AppFileExtension, ZmtAppController.GetInstance().AppFileVersion);
        #endregion

        #region constructor

        public ZmtProjectContext() : base(ZmtAppController.GetInstance().MetaSession, true, true)
        {
            this.XmlSession = new XmlSession(this.MetaSession);
            this.UndoManager = new UndoManager(this.MetaSession);
            // Registering itself routes this context's own notifications to the IMvcObserver
            // handlers below.
            this.AddObserver(this);
        }
        #endregion

        #region IMvcObserver members
        void IMvcObserver<ZmtProject>.Update(ZmtProject observable, MvcObservableStatus status, object details)
        {
            // Notifications about other contexts' projects are ignored.
            if (observable != this.Project)
                return;

            if (status == MvcObservableStatus.ContentInserted)
            {
                // When the project is inserted, this context is selected in the deploy context. If
                // no plot is selected yet, the first plot and then its first layer are selected,
                // giving a new project a default plot and layer.
                this.DeployContext.Select(this, true, null);
                if (Selected.SelectCount<ZmtPlot>(typeof(ZmtProject)) == 0)
                {
                    ZmtPlot plot = Project.Plots.FirstOrDefault();
                    if (plot != null)
                    {
                        this.Select(plot, true, null);
                        ZmtPlotLayer layer = plot.Layers.FirstOrDefault();
                        if (layer != null)
                        {
                            this.Select(layer, true, null);
                        }
                    }
                }

                return;
            }

            if (status == MvcObservableStatus.ContentRemoved)
            {
                // Removing the project unselects this context in the deploy context.
                DeployContext.UnSelect(this, null);
                return;
            }
        }

        void IMvcObserver<ZmtPlotLayer>.Update(ZmtPlotLayer observable, MvcObservableStatus status, object details)
        {
            // The work runs through the UI dispatcher, because it changes the selection.
            UIDispatcher.GetInstance().Invoke(() =>
            {
                ZmtPlotObject po = this.Selected.SelectSingle<ZmtPlotObject>();
                if (po != null)
                { // generate a Selection-Calculation, in case none exists
                    observable.CalculationByPlotObject(po, true);
                }

                foreach (ZmtCalculation calc in observable.Calculations)
                {
                    if (status == MvcObservableStatus.ContentInserted)
                    {
                        // On insert, calculations whose plot object is selected are selected too.
                        // On removal, any selected calculation is unselected.
                        if (this.Selected.Contains(calc.AttachedObject))
                        {
                            this.Select(calc, false);
                        }
                    }

                    if (status == MvcObservableStatus.ContentRemoved)
                    {
                        if (this.Selected.Contains(calc))
                        {
                            this.UnSelect(calc);
                        }
                    }
                }
            },
            (status == MvcObservableStatus.ContentInserted || status == MvcObservableStatus.ContentRemoved));
        }

        void IMvcObserver<ZmtPlotObject>.Update(ZmtPlotObject observable, MvcObservableStatus status, object details)
        {
            // Only layers that are currently selected get a calculation for this object;
            // CalculationByPlotObject with true creates one if it is missing.
            foreach (ZmtPlotLayer layer in observable.ParentPlot.Layers)
            {
                if (this.Selected.Contains(layer))
                {
                    ZmtCalculation calc = layer.CalculationByPlotObject(observable, true);

                    if (status == MvcObservableStatus.Updated)
                    {
                        // Forwarding the update to the calculation's observers lets displays of
                        // its results refresh.
                        this.UpdateObservers(calc, status, details);
                    }

                    if (status == MvcObservableStatus.ContentInserted)
                    {
                        this.Select(calc, false);
                    }

                    if (status == MvcObservableStatus.ContentRemoved)
                    {
                        if (this.Selected.Contains(calc))
                        {
                            this.UnSelect(calc);
                        }
                    }
                }
            }
        }

        void IMvcObserver<ZmtCalculation>.Update(ZmtCalculation observable, MvcObservableStatus status, object details)
        {
            if (status== MvcObservableStatus.ContentInserted)
            {
                // A newly inserted calculation pulls its layer and its plot object into the
                // selection.
                this.Select(observable.ParentLayer, true, null);
                this.Select(observable.AttachedObject, true, null);
            }
        }
        #endregion

        #region public properties

        public static IEnumerable<ZmtProjectContext> ProjectContexts
            => ZmtAppController.GetInstance().DeployContext.Visible.Select<ZmtProjectContext>();

        /// <summary>
        /// SingleOrDefault throws if more than one context has its project selected; UnSelectElse
        /// keeps this to at most one.
        /// </summary>
        public static ZmtProjectContext SelectedProjectContext
            => ProjectContexts.Where((ct) => ct.Selected.Contains(ct.Project)).SingleOrDefault<ZmtProjectContext>();

        public ZmtPlotMode PlotMode { get; set; }
        #endregion

        #region public Properties

        /// <summary>
        /// Returns true, if Project is loaded and available
        /// </summary>
        public bool IsActive
            => this.Project != null && this.Visible.Contains(this.Project);

        /// <summary>
        /// Returns true, if the Project is active AND (the current file version differs from the expected version OR MetaSession has changes)
        /// </summary>
        public bool HaveChanges
            => this.IsActive && ((!expectedFileFormat.Compare(this.fileFormat)) || this.MetaSession.HaveChanges(this.Project, MetaUsage.PersistableContent));

        public ZmtProject Project { get; private set; }

        public string FilePath { get; private set; }

        /// <summary>
        /// Unsaved projects fall back to the "new N" name given in New.
        /// </summary>
        public string FileName => string.IsNullOrEmpty(this.FilePath) ? this.alternativeFileName : Path.GetFileName(this.FilePath);

        /// <summary>
        /// Compares by reference, so only this exact context is excluded.
        /// </summary>
        public IEnumerable<ZmtProjectContext> ElseProjectContexts => ProjectContexts.Where(ct => !object.ReferenceEquals(ct, this));

        MvcContext DeployContext => ZmtAppController.GetInstance().DeployContext;

        XmlSession XmlSession { get; set; }

        IUIMediator UIMediator => AppController.GetInstance().UIMediator;
        #endregion

        #region static methode
        /// <summary>
        /// check, if saving to file is permitted
        /// (not permitted, if the application is an evaluation-version) 
        /// </summary>
        public static bool PermitSaveToFile()
        {
            // In an evaluation activation, a message is shown and false is returned; every save
            // path checks this first.
            AppActivation actiavtion = AppController.GetInstance().Activation;
            if (actiavtion.IsEvaluation)
            {
                actiavtion.ShowMessageNoEvaluationFeature();
                return false;
            }

            return true;
        }
        /// <summary>
        /// Saves all Projekt for which HaveChanges==true 
        /// </summary>
        public static void SaveAll()
        {
            // Contexts with changes but no file path get a save dialog, because Save(true) allows
            // a new file.
            if (!PermitSaveToFile()) return;

            foreach (ZmtProjectContext zct in ProjectContexts.Where((ct) => ct.HaveChanges))
            {
                zct.Save(true);
            }
        }

        /// <summary>
        /// Closes all opened project
        /// </summary>
        /// <returns> true, if all project are closed; false, if at least one project persist (e.g. have cooresponding remaining File)</returns>
        public static bool CloseAll()
        {
            // ToList takes a snapshot, because Close hides contexts and so changes the Visible
            // set. The loop stops at the first context that refuses to close; contexts closed
            // before it stay closed.
            foreach (ZmtProjectContext ct in ProjectContexts.ToList())
            {
                if (!ct.Close()) return false;
            }

            return true;
        }
        #endregion

        #region public methode

        public void New()
        {
            if (this.Project != null)
            {
                // If the user cancels closing the current project, no new project is created.
                if (!this.Close()) return;
            }
            this.alternativeFileName = string.Format("new {0}", ++newcount);
            // The new project starts with one plot containing one layer.
            this.Project = this.MetaSession.CreateInstance<ZmtProject>(this);
            this.Project.Insert();
            ZmtPlot firstplot = this.MetaSession.InsertReferenceInstance<ZmtPlot>(this.Project);
            this.MetaSession.InsertReferenceInstance<ZmtPlotLayer>(firstplot);

            // Show comes before Select, because Select, through EnsureProject, requires the
            // project to be visible.
            this.Show();
            this.Select();
        }

        /// <summary>
        /// Opens a file and deserialize its content to a ZmtProject. If the document already opened its ProjectContext was brought to front. 
        /// If a different document is currently opened, it is closed.
        /// </summary>
        public void OpenFromFile(string filePath)
        {
            using (new ProgressExecution("Progress_DocumentOpen", new string[] { filePath }, 0d, true, false, true))
            {
                using (new BenchmarkExecution(this, ".OpenFromFile(" + filePath + ")"))
                {
                    foreach (ZmtProjectContext ct in ProjectContexts)
                    {
                        // If the file is already open, that context is selected and this one stays
                        // unchanged, even when they are different contexts.
                        if (ct.FilePath == filePath)
                        {
                            ct.Select();
                            return;
                        }
                    }

                    // If the user cancels closing the current project, the open is aborted.
                    if (this.Project != null && !this.Close())
                        return;

                    XDocument document = XDocument.Load(filePath);

                    if (XDocumentEx.Evaluate(document, filePath, expectedFileFormat))
                    { // file version is okay - try to deserialize
                        // The file format is read after the updates, so it reflects the upgraded
                        // header. If the update chain stopped early, fileFormat still differs from
                        // the expected format and HaveChanges stays true.
                        bool doUpdates = ZmtFileUpdate.ExecuteAll(ref document, expectedFileFormat.FileVersion);
                        XDocumentEx.TryReadFFEFormat(document, out this.fileFormat);

                        this.Project = this.XmlSession.Deserialize<ZmtProject>(document, this);

                        this.FilePath = filePath;

                        RecentDocuments.GetInstance().Add(this.FilePath);
                        this.Show();
                        this.Select();

                        // An upgraded file is written back in the current format. FilePath is
                        // already set, so Save does not throw; a path inside the application
                        // directory still leads to a save dialog.
                        if (doUpdates) this.Save();
                    }
                }
            }
        }

        public bool OpenFromFile()
        {
            using (new BenchmarkExecution(this, ".OpenFromFile()"))
            {
                string filename;
                if (this.UIMediator.OpenFile(AppController.GetInstance().AppName + " Project", ZmtAppController.GetInstance().AppFileExtension, out filename))
                {
                    this.OpenFromFile(filename);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Determines, if a filepath can be saved; is not allowed for paths within the application directory
        /// </summary>
        public bool CanSaveToFile(string filePath)
        {
            // Example: a file opened from under the application path returns false, so callers
            // fall back to a save dialog.
            return !filePath.StartsWith(AppController.GetInstance().UIMediator.ApplicationPath);
        }
        /// <summary>
        /// Serialize to a file. If the file does not exists a File-History entry is created
        /// </summary>
        /// <param name="fileName"></param>
        public void SaveToFile(string fileName)
        {
            if (!PermitSaveToFile())
                return;

            // This is checked before writing, because the write creates the file.
            bool fileexists = File.Exists(fileName);

            // Only a loaded project is required, not a visible one.
            this.EnsureProject(false);

            XDocument document = new XDocument();
            XDocumentEx.WriteXmlDeclaration(document);
            // The header is always the expected format, whatever version the file was loaded from.
            XDocumentEx.WriteFFEFormat(document, expectedFileFormat);

            this.XmlSession.Serialize(document, this.Project);

            // FileMode.Create overwrites and truncates an existing file.
            using (FileStream stream = new FileStream(fileName, FileMode.Create))
            {
                document.Save(stream);
            }

            // Resetting fileFormat makes the format part of HaveChanges compare as equal.
            this.fileFormat = expectedFileFormat;
            this.FilePath = fileName;
            // Observers of the project are told about the new path and file name.
            this.UpdateObservers(this.Project, MvcObservableStatus.Updated, null);
            if (!fileexists)
                RecentDocuments.GetInstance().Add(this.FilePath);
        }
        /// <summary>
        /// Serialize to a file without until a name is defined by user. If the file does not exists a File-History entry is created
        /// </summary>
        /// <param name="tryexisting"></param>
        /// <returns>false if aborted by user</returns>
        public bool SaveToFile(bool tryexisting = false)
        {
            if (!PermitSaveToFile())
                return false;

            // With tryexisting false, or with no FilePath, the user must pick a name; cancelling
            // the dialog returns false.
            string filename = (tryexisting ? this.FilePath : "");
            if (string.IsNullOrEmpty(filename) && !this.UIMediator.SaveFile(AppController.GetInstance().AppName + " Project", ZmtAppController.GetInstance().AppFileExtension, out filename))
            {
                return false;
            }

            this.SaveToFile(filename);
            return true;
        }

        /// <param name="allownewfile">true if file dialog is wanted otherwise an Exception is thrown</param>
        public void Save(bool allownewfile = false)
        {
            if (!PermitSaveToFile())
                return;

            // Save(false) without a path throws; Save(true) opens a dialog instead.
            if (!allownewfile && string.IsNullOrEmpty(this.FilePath))
            {
                throw new InvalidOperationException("Unknown Filename!");
            }

            // The existing path is reused unless it lies inside the application directory.
            this.SaveToFile((!string.IsNullOrEmpty(this.FilePath))&&(this.CanSaveToFile(this.FilePath)));
        }

        public void Select(bool dispatch = true)
        {
            if (dispatch)
            {
                // The call re-enters on the UI dispatcher with dispatch false, so the selection
                // change happens there.
                UIDispatcher.GetInstance().Invoke(() => { this.Select(false); }, false);
                return;
            }

            this.EnsureProject();
            base.Select(this.Project);
            // Only this context's project remains selected, which keeps SelectedProjectContext
            // unique.
            this.UnSelectElse();
        }

        public void UnSelect()
        {
            this.EnsureProject();
            base.UnSelect(this.Project);
        }

        public void Show()
        {
            // The project is not yet visible when it is shown, so only a loaded project is
            // required.
            this.EnsureProject(false);
            this.DeployContext.UpdateObservers(this, MvcObservableStatus.Inserted, null);
            base.ProvideObservers(this.Project, MvcObservableStatus.Inserted, null);
        }

        public void Hide()
        {
            this.EnsureProject();
            // The project's removal is announced first, then the context's own removal in the
            // deploy context.
            this.UpdateObservers(this.Project, MvcObservableStatus.Removed, null);
            this.DeployContext.UpdateObservers(this, MvcObservableStatus.Removed, null);
        }
        /// <summary>
        /// close if possible; if Project.HaveChanges, user is asked to Save to file 
        /// </summary>
        /// <returns> true, if project can be closed; false, if the project remains</returns>
        public bool Close()
        {
            if (this.HaveChanges)
            {
                // Answering yes saves first; a save aborted by the user keeps the project open.
                // Answering no closes it without saving, and cancelling keeps it open.
                if (this.UIMediator.ConfirmMessage(this.UIMediator.GetResourceString("Label_CmdDocumentSave", ""), 
                                                   string.Format(this.UIMediator.GetResourceString("Message_Document_Save", ""), this.FileName), 
                                                   out bool cancel))
                {
                    if (!this.SaveToFile((!string.IsNullOrEmpty(this.FilePath))&&(this.CanSaveToFile(this.FilePath))))
                        return false;
                }

                if (cancel)
                    return false;
            }

            this.Hide();
            // Another open context, if there is one, becomes selected once this one is hidden.
            this.SelectFirstElse();
            // Clearing the project and path lets this context be reused by New or OpenFromFile.
            this.Project = null;
            this.FilePath = "";
            return true;
        }

        #endregion

        #region private members

        /// <summary>
        /// Throws if no project is loaded. By default it also throws when the project is not
        /// visible.
        /// </summary>
        void EnsureProject(bool visible = true)
        {
            if (this.Project == null)
            {
                throw new InvalidOperationException("No Project is loaded!");
            }
            else
            {
                if (visible && (! this.Visible.Contains(this.Project)))
                {
                    {
                        throw new InvalidOperationException("No Project is visible!");
                    }
                }
            }
        }
        private ZmtProjectContext SelectFirstElse()
        {
            // Selects the first other context and returns it, or returns null if there is none.
            foreach (ZmtProjectContext ct in this.ElseProjectContexts)
            {
                ct.Select();
                return ct;
            }
            return null;
        }

        private void UnSelectElse()
        {
            foreach (ZmtProjectContext ct in this.ElseProjectContexts)
            {
                ct.UnSelect();
            }
        }

        /// <summary>
        /// Display name used for projects that have no file path yet.
        /// </summary>
        private string alternativeFileName;
        /// <summary>
        /// Format read from the loaded file or written on the last save, compared against the
        /// expected format by HaveChanges.
        /// </summary>
        private XDocumentEx.FFEFormat fileFormat;
        #endregion
    }
}
