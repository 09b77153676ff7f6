/*
 * Declares the VCarDAS2Helper class with no members, so it holds no state and provides no
 * behavior.
 */
using Caliburn.Micro;
using IWshRuntimeLibrary;
using QUAREFEN.Common.Tool.WebAPI;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.IO.Compression;
using System.IO.Packaging;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Security.Policy;
using System.Timers;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace TeltaDex.Helpers
{
    public class VCarDAS2Helper
    {
    }
}
