/*
 * Exercises the configuration pool manager: saving IP, MAC, WWNN and WWPN pools through their
 * editors, editing and cancelling, deleting, and refusing bad input. Each test reads back what the
 * site holds through a new ConfigurationPoolManagerViewModel, so a pool counts as stored only if a
 * fresh manager lists it. The constructor puts this instance's connection on the shared
 * ExecutionContextData, which the editors and CMWrapper use. xunit builds a new test class
 * instance for each test, so each test sets its own connection. NewPool, Editor and Save repeat
 * the steps the manager's commands take: add to the list, open the editor of the type, then fill
 * it in and save.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Calranex.Integration.ConfigurationManager;
using Calranex.Integration.PoolManager.Model;
using Calranex.Integration.PoolManager.ViewModel;
using Calranex.Integration.Types;
using Calranex.Integration.UI.Common.ViewModel.ConfigurationPools;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Xunit;

namespace Calranex.Tests
{
    public class PoolManagerTests
    {
        /// <summary>
        /// One connection per test instance, shared by the manager, the editors and the wrapper
        /// through ExecutionContextData.
        /// </summary>
        readonly WqlConnectionManager connection = new WqlConnectionManager();

        public PoolManagerTests()
        {
            // Must be set before any manager or editor is built, since they reach the site through
            // the shared context.
            ExecutionContextData.Instance.SetConnectionManager(connection);
        }

        /// <summary>A new pool joins the list before its editor opens, as New does.</summary>
        static CalranexConfigurationPool NewPool(ConfigurationPoolManagerViewModel manager, ConfigurationPoolType type)
        {
            // PoolData starts empty so that the tests can check that a refused or cancelled save
            // left it unchanged.
            CalranexConfigurationPool pool = new CalranexConfigurationPool { PoolType = type, PoolData = string.Empty, ExtraData = string.Empty, Name = "New Pool" };
            manager.ConfigurationPools.Add(pool);
            return pool;
        }

        /// <summary>The editor of the pool's type over the names of its type, as the manager opens it.</summary>
        static PoolViewModel Editor(ConfigurationPoolManagerViewModel manager, CalranexConfigurationPool pool)
        {
            // Names of the pools of the same type, including the one being edited. The editor
            // checks new names against these, so a name may repeat across types.
            ObservableCollection<string> names = new ObservableCollection<string>(manager.ConfigurationPools.Where(p => p.PoolType == pool.PoolType).Select(p => p.Name));
            // WWNN and WWPN pools both fall to the default and share WwnWwpViewModel.
            switch (pool.PoolType)
            {
                case ConfigurationPoolType.IpPool:
                    return new IpAddressPoolViewModel(pool, names, ExecutionContextData.Instance.ConnectionManager);
                case ConfigurationPoolType.MacPool:
                    return new MacPoolViewModel(pool, names, ExecutionContextData.Instance.ConnectionManager);
                default:
                    return new WwnWwpViewModel(pool, names, ExecutionContextData.Instance.ConnectionManager);
            }
        }

        static bool Save(PoolViewModel editor, string name, string first, string last)
        {
            bool closed = false;
            // The editor closes only after a successful save, so the flag is the save result; a
            // refusal leaves it false and sets ErrorMessage.
            editor.CloseButtonHandler += () => closed = true;
            editor.Name = name;
            editor.FirstAddress = first;
            editor.LastAddress = last;
            editor.SaveCommand.Execute(null);
            return closed;
        }

        [Fact]
        public void APoolSavedThroughEachEditorIsListed()
        {
            var pools = new[]
            {
                (ConfigurationPoolType.IpPool, "Rack IPs", "127.0.0.10", "127.0.0.50"),
                (ConfigurationPoolType.MacPool, "Rack MACs", "00:25:B5:00:00:00", "00:25:B5:00:00:FF"),
                (ConfigurationPoolType.WwnnPool, "Rack WWNNs", "20:00:00:25:B5:00:00:00", "20:00:00:25:B5:00:00:3F"),
                (ConfigurationPoolType.WwpnPool, "Rack WWPNs", "20:00:00:25:B5:01:00:00", "20:00:00:25:B5:01:00:3F"),
            };
            foreach (var (type, name, first, last) in pools)
            {
                ConfigurationPoolManagerViewModel manager = new ConfigurationPoolManagerViewModel();
                CalranexConfigurationPool pool = NewPool(manager, type);
                PoolViewModel editor = Editor(manager, pool);
                Assert.True(Save(editor, name, first, last), editor.ErrorMessage);
                // A saved pool stores its range as "first-last" in PoolData.
                Assert.Equal(first + "-" + last, pool.PoolData);
            }

            var listed = new ConfigurationPoolManagerViewModel().ConfigurationPools;
            // A fresh manager must list all four pools in the order they were saved, with type,
            // name and range.
            Assert.Equal(pools.Select(p => (p.Item1, p.Item2, p.Item3 + "-" + p.Item4)), listed.Select(p => (p.PoolType, p.Name, p.PoolData)));
            // Each listed pool must carry its edit action.
            Assert.All(listed, pool => Assert.NotNull(pool.EditPool));
        }

        [Fact]
        public void AnEditChangesTheStoredPoolAndACancelledNewPoolStaysEmpty()
        {
            ConfigurationPoolManagerViewModel manager = new ConfigurationPoolManagerViewModel();
            Assert.True(Save(Editor(manager, NewPool(manager, ConfigurationPoolType.IpPool)), "Rack IPs", "127.0.0.10", "127.0.0.50"));

            // A fresh manager, so the edit works on the stored pool rather than the object just
            // saved.
            manager = new ConfigurationPoolManagerViewModel();
            CalranexConfigurationPool stored = Assert.Single(manager.ConfigurationPools);
            PoolViewModel editor = Editor(manager, stored);
            // The editor opens filled with the stored name and the two ends of the range.
            Assert.Equal(new[] { "Rack IPs", "127.0.0.10", "127.0.0.50" }, new[] { editor.Name, editor.FirstAddress, editor.LastAddress });
            Assert.True(Save(editor, "Rack IPs", "127.0.0.10", "127.0.0.90"));
            // The edit replaces the stored range rather than adding a second pool.
            Assert.Equal("127.0.0.10-127.0.0.90", Assert.Single(new ConfigurationPoolManagerViewModel().ConfigurationPools).PoolData);

            CalranexConfigurationPool cancelled = NewPool(manager, ConfigurationPoolType.MacPool);
            bool closed = false;
            editor = Editor(manager, cancelled);
            editor.CloseButtonHandler += () => closed = true;
            editor.CancelCommand.Execute(null);
            Assert.True(closed);
            // Cancelling closes the editor but leaves the new pool's data empty and stores
            // nothing.
            Assert.Equal(string.Empty, cancelled.PoolData);
            Assert.Single(new ConfigurationPoolManagerViewModel().ConfigurationPools);
        }

        [Fact]
        public void ADeletedPoolLeavesTheSite()
        {
            ConfigurationPoolManagerViewModel manager = new ConfigurationPoolManagerViewModel();
            Assert.True(Save(Editor(manager, NewPool(manager, ConfigurationPoolType.MacPool)), "Rack MACs", "00:25:B5:00:00:00", "00:25:B5:00:00:FF"));
            // The site assigns the ID when the pool is stored.
            int id = Assert.Single(new ConfigurationPoolManagerViewModel().ConfigurationPools).ID;

            Assert.True(ExecutionContextData.Instance.CMWrapper.DeleteConfigurationPool(id));
            Assert.Empty(new ConfigurationPoolManagerViewModel().ConfigurationPools);
            // Deleting an ID that is already gone returns false instead of throwing.
            Assert.False(ExecutionContextData.Instance.CMWrapper.DeleteConfigurationPool(id));
        }

        [Fact]
        public void TheEditorRefusesDuplicateNamesMalformedAddressesAndBackwardRanges()
        {
            ConfigurationPoolManagerViewModel manager = new ConfigurationPoolManagerViewModel();
            Assert.True(Save(Editor(manager, NewPool(manager, ConfigurationPoolType.IpPool)), "Rack", "127.0.0.10", "127.0.0.50"));
            // Reloaded so the stored "Rack" is among the names the next IP editor checks.
            manager = new ConfigurationPoolManagerViewModel();

            // Each row is a type, a name, two addresses and the message expected. "rack" clashes
            // with "Rack", so the name check ignores case. Other rows use a MAC with five groups,
            // an octet of 256, a WWN holding the letter G, a WWPN whose last address is
            // MAC-length, and ranges that run backward. "Rack" is reused for the other types,
            // where only the address is at fault.
            var refused = new[]
            {
                (ConfigurationPoolType.IpPool, "rack", "127.0.0.60", "127.0.0.70", "A IP Pool named rack exists already"),
                (ConfigurationPoolType.IpPool, "Other", "127.0.0.256", "127.0.0.70", "Enter the first address as an IP address (0.0.0.0)"),
                (ConfigurationPoolType.IpPool, "Other", "127.0.0.80", "127.0.0.70", "The last address must not be before the first address"),
                (ConfigurationPoolType.MacPool, "Rack", "00:25:B5:00:00", "00:25:B5:00:00:FF", "Enter the first address as a MAC address (00:25:B5:00:00:00)"),
                (ConfigurationPoolType.MacPool, "Rack", "00:25:B5:00:01:00", "00:25:B5:00:00:FF", "The last address must not be before the first address"),
                (ConfigurationPoolType.WwnnPool, "Rack", "20:00:00:25:B5:00:00:00", "20:00:00:25:B5:00:00:G0", "Enter the last address as a world wide name (20:00:00:25:B5:00:00:00)"),
                (ConfigurationPoolType.WwpnPool, "Rack", "20:00:00:25:B5:00:00:00", "00:25:B5:00:00:FF", "Enter the last address as a world wide name (20:00:00:25:B5:00:00:00)"),
            };
            foreach (var (type, name, first, last, error) in refused)
            {
                CalranexConfigurationPool pool = NewPool(manager, type);
                PoolViewModel editor = Editor(manager, pool);
                Assert.False(Save(editor, name, first, last));
                Assert.Equal(error, editor.ErrorMessage);
                Assert.Equal(string.Empty, pool.PoolData);
                // Removed so the leftover "New Pool" does not join the name list of the next
                // editor.
                manager.ConfigurationPools.Remove(pool);
            }
            // Only the pool saved at the start is stored; no refused save reached the site.
            Assert.Single(new ConfigurationPoolManagerViewModel().ConfigurationPools);
        }
    }
}
