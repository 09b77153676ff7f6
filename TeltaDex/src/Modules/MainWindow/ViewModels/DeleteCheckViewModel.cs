/*
 * An empty internal view model with a parameterless constructor and no state or behaviour.
 */
using Caliburn.Micro;
using System.ComponentModel.Composition;
using TeltaDex.Modules.MainWindow.Models;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Properties;

namespace TeltaDex.Modules.MainWindow.ViewModels
{
    internal class DeleteCheckViewModel
    {
        public DeleteCheckViewModel()
        {

        }
    }
}
