using AlveFen.FFrx.Mvc;
using AlveFen.Product.Zonemeter.Model;
using AlveFen.Product.Zonemeter.Controller;

namespace AlveFen.Product.Zonemeter.Controller
{
    /// <summary>
    /// The class ZmtBaseCommand is the base of all commands of Zonemeter. 
    /// </summary>
    public abstract class ZmtBaseCommand : Common.Mvc.RichCommand
    {
        /// <summary>
        /// <c>ctor</c> Initialize the class.
        /// </summary>
        /// <param name="key">Key of the command.</param>
        public ZmtBaseCommand(string key) : base(key, null) { }

        /// <summary>
        /// The project context in case of the target of the commands is the project context.
        /// </summary>
        public ZmtProjectContext ProjectContext
        {
            // The command's own target takes precedence; the MVC context is consulted only when
            // the target is not a project context.
            get 
            {
                if (this.TargetObject is ZmtProjectContext) return this.TargetObject as ZmtProjectContext;
                else if (this.MvcContext != null && this.MvcContext.MetaSession != null && this.MvcContext is ZmtProjectContext)
                {
                    // Reached only when the MVC context has a meta session; a context without one
                    // yields null.
                    return (ZmtProjectContext)this.MvcContext;
                }
                else return null;
            }
        }
    }
}
