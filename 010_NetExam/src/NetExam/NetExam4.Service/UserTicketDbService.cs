/*
 * Keeps user tickets in a LiteDB file inside the service settings directory and tells listeners
 * when tickets are stored or removed. The constructor connects at once: the first open tries a
 * password-protected connection and falls back to an unprotected one, and the outcome is
 * remembered for later reopens. Lookups go by subsection, id or name, and new tickets carry the
 * current account's id when it can be read. Serialize and Deserialize close the database, copy the
 * raw file out or in, and then reconnect.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;

using LiteDB;
using RalveVex.SharedDTO;
using NLog;


using Dorleria.NetExam.Common;
using Dorleria.NetExam.Settings;
using NetExam.DataAccess.DB.Data;

namespace Dorleria.NetExam.Service {
  public class UserTicketDbService : IUserTicketDbService, INotifyCollectionChanged, ISerializableDb {
    private readonly ILogger m_logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Lists only the default file name, even when the instance was built with a different one.
    /// </summary>
    public string[] AcceptableNames { get; } = { DbName };

    public const string DbName = "usertickets.db";
    protected LiteDatabase m_database;
    protected ILiteCollection<GimsUserTicket> m_userTickets;
    /// <summary>
    /// Null until the first open; after that it records whether the password connection worked, so
    /// later opens skip the probe.
    /// </summary>
    protected bool? m_hasPassword;
    protected string m_strDbName;
    public bool IsOpen { get; set; }

    private readonly IServiceSettings m_serviceSettings;

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    public UserTicketDbService(IServiceSettings serviceSettings) : this(DbName, serviceSettings) {
      m_logger.Trace("UserTicketDbService()");
    }

    public UserTicketDbService(string strDbName, IServiceSettings serviceSettings) {
      m_strDbName = strDbName;
      m_serviceSettings = serviceSettings;
      m_logger.Trace("UserTicketDbService(" + m_serviceSettings.FullSettingsDir + "\\" + strDbName + ")");
      Connect(strDbName);
    }

    public void Connect() {
      Connect(DbName);
    }

    /// <summary>
    /// A no-op while a database is open, so callers that reopen must dispose it and set it to null
    /// first. On failure the error is logged, not rethrown, and IsOpen is not set.
    /// </summary>
    private void Connect(string strDbName) {
      try {
        if (m_database != null) {
          return;
        }
        m_database = OpenDatabase(strDbName);

        m_userTickets = m_database.GetCollection<GimsUserTicket>(AttributeUtil.GetCollectionName(typeof(GimsUserTicket)));
        m_userTickets.EnsureIndex(x => x.Id, true);
        m_userTickets.EnsureIndex(x => x.SubsectionId);
        // The "[*]" path indexes each element of the list, so a ticket can be found by any one of
        // its subsection ids.
        m_userTickets.EnsureIndex("SubsectionIdList", "$.SubsectionIdList[*]");
        IsOpen = true;

      } catch (Exception e) {
        m_logger.Error(e);
      }
    }

    private LiteDatabase OpenDatabase(string strDbName) {
      LiteDatabase database = null;
      LiteDatabase OpenWithPassword() {
        database = new LiteDatabase(DefaultConfiguration.GetOfficialBaseConnectionString(Path.Combine(m_serviceSettings.FullSettingsDir, strDbName)));
        return database;
      }

      LiteDatabase OpenWithoutPassword() {
        database = new LiteDatabase(DefaultConfiguration.GetOfficialBaseConnectionString(Path.Combine(m_serviceSettings.FullSettingsDir, strDbName), null));
        return database;
      }

      // First open: if the password open or the read after it throws, the half-opened handle is
      // disposed and the file is reopened without a password. Example: null, then the probe fails,
      // so the flag becomes false.
      if (!m_hasPassword.HasValue) {
        try {
          database = OpenWithPassword();
          // Reading the collection names makes any failure of the password open show up inside
          // this try.
          database.GetCollectionNames();
          m_hasPassword = true;
        } catch (Exception e) {
          m_logger.Warn(e);
          database?.Dispose();
          database = OpenWithoutPassword();
          m_hasPassword = false;
        }
      } else {
        if (m_hasPassword == true) {
          database = OpenWithPassword();
        } else {
          database = OpenWithoutPassword();
        }
      }

      return database;
    }

    public IEnumerable<GimsUserTicket> GetTicketsBySubsectionId(Guid subsectionStableId) {
      var ticketNames = m_userTickets.Find(Query.EQ("SubsectionId", subsectionStableId));
      return ticketNames;
    }

    public IEnumerable<GimsUserTicket> GetTicketsBySubsectionIdList(IEnumerable<Guid> subsectionStableIdList) {
      var ticketNames = m_userTickets.Find(Query.Or(Query.In("SubsectionIdList[*] ANY", subsectionStableIdList.Select(q => new BsonValue(q))), Query.Contains("SubsectionIdList", subsectionStableIdList.ToString())));
      return ticketNames;
    }

    public UserTicket GetTicketById(Guid id) {
      UserTicket ticket = m_userTickets.FindById(id);
      return ticket;
    }

    public UserTicket GetTicketByName(string name) {
      UserTicket ticket = m_userTickets.FindOne(Query.EQ("Name", name));
      return ticket;
    }


    public void Save(GimsUserTicket userTicket) {
      m_logger.Debug($"Save {userTicket.Id} {userTicket.Name}");
      m_logger.Debug($"Save {{userTicket}}", userTicket);
      // LiteDB's Upsert returns true only when it inserts, so updating an existing ticket raises
      // no event.
      if (m_userTickets.Upsert(userTicket)) {
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, userTicket));
      }

    }

    public void Remove(GimsUserTicket userTicket) {
      m_logger.Debug($"Remove {userTicket.Id} {userTicket.Name}");
      m_logger.Debug($"Remove {{userTicket}}", userTicket);
      // The Remove event is raised whether or not a document with that id existed.
      m_userTickets.Delete(userTicket.Id);

      CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, userTicket));
    }

    /// <summary>
    /// Set once, when the type is initialized, and shared by every instance.
    /// </summary>
    static Guid s_currentUserId = CurrentUserId();

    // UserPrincipal (System.DirectoryServices.AccountManagement) is there on Windows only: elsewhere the id stays empty.
    static Guid CurrentUserId() { try { return ReadCurrentUserId(); } catch (Exception) { return Guid.Empty; } }

    /// <summary>
    /// Kept out of line so that a failure to load UserPrincipal is thrown when this method is
    /// compiled, inside CurrentUserId's try.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static Guid ReadCurrentUserId() => UserPrincipal.Current.Guid != null ? (Guid)UserPrincipal.Current.Guid : Guid.Empty;

    /// <summary>
    /// Each call gets a fresh id and no subsection.
    /// </summary>
    public GimsUserTicket NewUserTicket() {
      return new GimsUserTicket {
        Id = Guid.NewGuid(),
        UserId = s_currentUserId,
        CreationDate = DateTime.Now,
        ModificationDate = DateTime.Now,
        SubsectionId = Guid.Empty
      };
    }


    #region ISerializableDb
    public string FileName => DbName;

    public Stream Serialize() {
      m_database.Dispose();
      m_database = null;

      // The whole file is read into memory before reconnecting, so the returned stream does not
      // depend on the file.
      var stream = new MemoryStream(File.ReadAllBytes(Path.Combine(m_serviceSettings.FullSettingsDir, m_strDbName)));
      Connect(m_strDbName);
      return stream;
    }



    /// <summary>
    /// FileMode.Create truncates any existing file before the incoming bytes are copied in.
    /// </summary>
    public void Deserialize(Stream stream) {
      m_database.Dispose();
      m_database = null;

      using (var f = new FileStream(Path.Combine(m_serviceSettings.FullSettingsDir, m_strDbName), FileMode.Create, FileAccess.Write))
      {
        stream.CopyTo(f);
      }
      // LiteDB 5 keeps its write-ahead log beside the file: the old log would replay over the restored data.
      File.Delete(Path.Combine(m_serviceSettings.FullSettingsDir, Path.GetFileNameWithoutExtension(m_strDbName) + "-log" + Path.GetExtension(m_strDbName)));
      // File.Delete does not throw when no log exists, so the reconnect runs in either case.
      Connect(m_strDbName);
    }
    #endregion


  }
}
