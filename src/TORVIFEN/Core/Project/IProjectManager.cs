/*
 * Loads or saves a project at a file path, working through the given device manager, and
 * asynchronously returns a bool.
 */
using System.Threading.Tasks;
using Registrator.Core.Managment;
using TORVIFEN.Core.Models;
using TORVIFEN.Core.Models.Template;

namespace TORVIFEN.Core.Project
{
    public interface IProjectManager
    {
        Task<bool> LoadProject(IDeviceManager deviceManager, string path);
        Task<bool> SaveProject(IDeviceManager deviceManager, string path);
    }

}
