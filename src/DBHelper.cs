/*
 * Keeps one lazily built object that opens the local SQLite database, brings its schema to
 * DATABASE_VERSION, and hands out one DAO per table, all sharing one connection. The first read of
 * Instance runs the constructor. It opens the connection, creates the version DAO, and calls
 * InitDB before creating the other DAOs. InitDB either builds every table through CreateDB and
 * stamps the version, leaves a current or newer database untouched, or runs UpgradeDB's chain of
 * steps upward from the stored version and records the new one. Close ends the connection, and
 * datasetInsert adds six fixed member_record_file rows under the current account's team when they
 * are absent.
 */
using UnityEngine;
using KinmasMaster.Models;
using MoxiEnum;

/// <summary>
/// Process-wide access point for the local SQLite database. It owns the single connection and one
/// data-access object per table, all sharing that connection.
/// </summary>
public class DBHelper
{
    /// <summary>
    /// Holds the single instance. It stays null until the first read of Instance, so nothing
    /// touches the database file before then.
    /// </summary>
    private static DBHelper _instance;
    /// <summary>
    /// The first read of Instance opens the database and creates or upgrades the schema, so that
    /// first access can be slow. Later reads return the same object.
    /// </summary>
    public static DBHelper Instance {
        // The null check and the assignment are separate steps, and the assignment happens only
        // after the constructor returns. If the constructor throws, for example while a migration
        // step runs, _instance stays null. The next read of Instance then tries the whole
        // open-and-migrate sequence again from the start.
        get {
            // The instance is built lazily here rather than in a static initializer, so opening
            // and migrating happen at first use and not at type load.
            if (_instance == null) {
                // When this assignment happens, the private constructor has already returned. By
                // then the connection is open, the schema is at DATABASE_VERSION or newer, and
                // every DAO field is set.
                _instance = new DBHelper();
            }
            // Every read after the first returns this same reference, also after Close has run,
            // because nothing in this class sets _instance back to null.
            return _instance;
        }
    }

    // Tables
    public readonly AngleConfigurationDao angleConfigurationDao;
    /// <summary>
    /// This DAO is assigned before InitDB runs, unlike the others, because InitDB reads and writes
    /// the stored schema version through it.
    /// </summary>
    public readonly DatabaseVersionDao databaseVersionDao;
    /// <summary>
    /// All DAO fields are readonly and assigned only in the private constructor, so every caller of
    /// Instance shares the same DAO objects and connection.
    /// </summary>
    public readonly DeviceInfoDao deviceInfoDao;
    /// <summary>
    /// device_version, the table named like this DAO, is keyed on an INT device_version_id alone
    /// and declares device_fw_version as VARCHAR(10). Upgrading through case 5 drops and recreates
    /// it, so a database upgraded from version 5 or lower starts with this table empty.
    /// </summary>
    public readonly DeviceVersionDao deviceVersionDao;
    /// <summary>
    /// initial_pose is keyed on a SMALLINT id. Both member_record_file and site_exercise_info
    /// reference it through an initial_pose_id column whose default is 0. Only member_record_file's
    /// link cascades on update, so when SQLite enforces foreign keys, changing a pose id carries
    /// into record files and is refused for exercises that use it.
    /// </summary>
    public readonly InitialPoseDao initialPoseDao;
    /// <summary>
    /// member_evaluation_record is keyed on team, member and record file, so each record file holds
    /// at most one evaluation row. assist came in case 3 with default 0 and tester_member_id in
    /// case 4 with default '', so rows written before those steps carry those default values.
    /// </summary>
    public readonly MemberEvaluationRecordDao memberEvaluationRecordDao;
    /// <summary>
    /// member_info holds only member_id and email. team_member_info, site_member_info and
    /// device_info all point at its member_id, so when foreign keys are enforced a member row has
    /// to exist before any of those rows can refer to it.
    /// </summary>
    public readonly MemberInfoDao memberInfoDao;
    /// <summary>
    /// member_record_file is keyed on team, member and record_file_id. When foreign keys are
    /// enforced, its team and member pair must match a team_member_info row. datasetInsert below
    /// writes its six fixed rows through this DAO.
    /// </summary>
    public readonly MemberRecordFileDao memberRecordFileDao;
    /// <summary>
    /// member_record_file_detail allows one file per data_type and clothing_type pair for each
    /// record file. Its foreign key to member_record_file cascades on delete and on update, so
    /// removing or re-keying a record file carries over to its detail rows when SQLite enforces
    /// foreign keys.
    /// </summary>
    public readonly MemberRecordFileDetailDao memberRecordFileDetailDao;
    /// <summary>
    /// site_member_info has the same columns as team_member_info but is keyed on site_id and
    /// member_id instead of team_id, so a member has at most one row per site. Its links to
    /// member_info and site_info do not cascade.
    /// </summary>
    public readonly SiteMemberInfoDao siteMemberInfoDao;
    /// <summary>
    /// team_member_info, keyed on team and member, is the target of foreign keys from
    /// member_record_file, human_behaviors_record and report_record. The last two reference it
    /// twice, once through member_id and once through tester_member_id, and both use the same
    /// team_id. So when foreign keys are enforced, the tester must also be a member of that team.
    /// </summary>
    public readonly TeamMemberInfoDao teamMemberInfoDao;
    /// <summary>
    /// site_class_info is keyed on site and class. Its link to site_info cascades updates of
    /// site_id but uses NO ACTION on delete, so a site cannot be deleted while it still has
    /// classes, when foreign keys are enforced.
    /// </summary>
    public readonly SiteClassInfoDao siteClassInfoDao;
    /// <summary>
    /// site_class_info_exercise places an exercise in a class with an exercise_order, at most once
    /// per class. Deleting the class or the exercise cascades to these rows.
    /// member_evaluation_record also references this table's three-column key.
    /// </summary>
    public readonly SiteClassInfoExerciseDao siteClassInfoExerciseDao;
    /// <summary>
    /// site_exercise_info gained description and description_media in case 1 and exercise_time in
    /// case 2. In a freshly created schema exercise_time is NOT NULL with no default, so inserts
    /// must supply a value. In an upgraded schema it defaults to 0.
    /// </summary>
    public readonly SiteExerciseInfoDao siteExerciseInfoDao;
    /// <summary>
    /// site_exercise_info_detail holds one file per data_type and clothing_type for each exercise,
    /// like member_record_file_detail does for record files. Its link to the exercise uses NO
    /// ACTION rather than cascade.
    /// </summary>
    public readonly SiteExerciseInfoDetailDao siteExerciseInfoDetailDao;
    /// <summary>
    /// site_exercise_info_evaluation_standard is dropped and recreated up to three times in the
    /// upgrade chain, so on any database upgraded from version 8 or lower it starts empty. Its
    /// current primary key has five columns, the last of which is evaluation_order.
    /// </summary>
    public readonly SiteExerciseInfoEvaluationStandardDao siteExerciseInfoEvaluationStandardDao;
    /// <summary>
    /// site_exercise_info_evaluation_standard_level gives each evaluation_level a name per site,
    /// keyed on site_id and evaluation_level. The standard table's site and level columns refer to
    /// this key.
    /// </summary>
    public readonly SiteExerciseInfoEvaluationStandardLevelDao siteExerciseInfoEvaluationStandardLevelDao;
    /// <summary>
    /// site_exercise_info_evaluation_comments is keyed on site, exercise and max_score and also
    /// stores min_score. Its two text columns are nullable, so a score range can exist without a
    /// comment or a suggestion.
    /// </summary>
    public readonly SiteExerciseInfoEvaluationCommentsDao siteExerciseInfoEvaluationCommentsDao;
    /// <summary>
    /// site_info is the table the site-scoped tables point at. Its site_report_form column came in
    /// case 6 with default 0. In a fresh schema that column has no default, so inserts must set it.
    /// Among the tables here, only team_info cascades when a site is deleted.
    /// </summary>
    public readonly SiteInfoDao siteInfoDao;
    /// <summary>
    /// team_angle_configuration_mapping lists which angle configurations a team uses, one row per
    /// site, team and configuration. Its links to team_info and angle_configuration are both NO
    /// ACTION.
    /// </summary>
    public readonly TeamAngleConfigurationMappingDao teamAngleConfigurationMappingDao;
    /// <summary>
    /// team_class_mapping assigns classes to teams. Its link to team_info cascades on delete and
    /// update, so deleting or re-keying a team carries over to these rows. Its link to
    /// site_class_info does not cascade.
    /// </summary>
    public readonly TeamClassMappingDao teamClassMappingDao;
    /// <summary>
    /// team_exercise_mapping pairs teams with exercises, keyed on site, team and exercise, with NO
    /// ACTION links to both team_info and site_exercise_info.
    /// </summary>
    public readonly TeamExerciseMappingDao teamExerciseMappingDao;
    /// <summary>
    /// team_info ties each team to one site through site_id. Both update and delete cascade from
    /// site_info. Most member-level tables use team_id as the first column of their key.
    /// </summary>
    public readonly TeamInfoDao teamInfoDao;
    /// <summary>
    /// human_behaviors_level stores level, name, description and scores under its own id. It
    /// carries human_behaviors_type_id as a plain column with no foreign key declared on it.
    /// </summary>
    public readonly HumanBehaviorsLevelDao humanBehaviorsLevelDao;
    /// <summary>
    /// human_behaviors_type is a list of names keyed on human_behaviors_type_id.
    /// human_behaviors_record points at it, and it first appears in an upgraded database in case 5,
    /// together with the level and record tables.
    /// </summary>
    public readonly HumanBehaviorsTypeDao humanBehaviorsTypeDao;
    /// <summary>
    /// human_behaviors_record is keyed on team, member and its own id. When foreign keys are
    /// enforced, its type and level ids must match rows in human_behaviors_type and
    /// human_behaviors_level.
    /// </summary>
    public readonly HumanBehaviorsRecordDao humanBehaviorsRecordDao;
    /// <summary>
    /// report_record adds report_order to team, member and report_record_id in its key, so one
    /// report id can span several ordered rows. record_file_id and human_behaviors_record_id are
    /// nullable, with no foreign keys declared. report_name came in case 6 with default ''.
    /// </summary>
    public readonly ReportRecordDao reportRecordDao;

    // Database
    private Database db;
    /// <summary>
    /// This is the name of the database file. Changing it makes the app open a different, empty
    /// database, which then goes through CreateDB as a fresh install.
    /// </summary>
    private readonly string DATABASE_NAME = "ixrobex-maestro";
    /// <summary>
    /// This is the schema version this code produces. CreateDB stores it, and UpgradeDB moves older
    /// databases up to it. When raising it, add a matching case to UpgradeDB and change CreateDB so
    /// both end at the same schema.
    /// </summary>
    private readonly short DATABASE_VERSION = 9;

    /// <summary>
    /// This constructor is private so that Instance is the only way in. The order of the steps
    /// matters: open the connection, make the version DAO, bring the schema up to date, and only
    /// then build the remaining DAOs.
    /// </summary>
    private DBHelper()
    {
        // Database
        db = new Database(DATABASE_NAME);
        // The connection must be open before any DAO is built or any query runs. Every later step
        // in the constructor uses it.
        db.openDatabaseConnecting();

        // Tables
        databaseVersionDao = new DatabaseVersionDao(db);

        // This must run after databaseVersionDao exists, because InitDB reads the version through
        // it. It must also run before the other DAOs are built, so any of them that use their
        // table at construction see the current schema.
        InitDB();

        // From here on the schema is at DATABASE_VERSION, or newer if the file came from a later
        // build. The DAOs below can assume those tables and columns exist.
        angleConfigurationDao = new AngleConfigurationDao(db);
        // device_info, the table named like this DAO, is keyed on member_id and a
        // device_serial_number declared VARCHAR(15), so one member can have several devices. No
        // upgrade step alters it, so its shape is always the one CreateDB gives.
        deviceInfoDao = new DeviceInfoDao(db);
        // device_version and device_info both declare device_fw_version as VARCHAR(10), but no
        // foreign key joins the two tables.
        deviceVersionDao = new DeviceVersionDao(db);
        // No statement in this class inserts into initial_pose, so on a fresh install it starts
        // empty, even though the initial_pose_id columns of two other tables default to 0 and
        // reference it.
        initialPoseDao = new InitialPoseDao(db);
        // member_evaluation_record points at site_class_info_exercise through site, class and
        // exercise, so an evaluation refers to an exercise as placed in one class, not to the
        // exercise alone. Its link to member_record_file cascades on delete and update.
        memberEvaluationRecordDao = new MemberEvaluationRecordDao(db);
        // member_info declares no foreign keys of its own, so it can be filled before any site or
        // team exists. No upgrade step alters it.
        memberInfoDao = new MemberInfoDao(db);
        // member_record_file declares time_offset as DECIMAL(9,2) and record_name as VARCHAR(128).
        // SQLite keeps such a length in the declared type but does not enforce it.
        memberRecordFileDao = new MemberRecordFileDao(db);
        // member_record_file_detail stores file_size as BIGINT, so sizes beyond the 32-bit range
        // fit. Both file_name and file_path are NOT NULL.
        memberRecordFileDetailDao = new MemberRecordFileDetailDao(db);
        // site_member_info, like team_member_info, declares password as VARCHAR(512) and
        // app_version as VARCHAR(32). No upgrade step changes either table.
        siteMemberInfoDao = new SiteMemberInfoDao(db);
        // team_member_info references team_info and member_info without cascade. So even though
        // team_info cascades from site_info, deleting a team with members here is refused when
        // foreign keys are enforced.
        teamMemberInfoDao = new TeamMemberInfoDao(db);
        // site_class_info has an index on site_id and is referenced through its two-column key by
        // both site_class_info_exercise and team_class_mapping.
        siteClassInfoDao = new SiteClassInfoDao(db);
        // exercise_order in site_class_info_exercise is a plain SMALLINT with no uniqueness
        // constraint, so the schema lets two exercises in one class share an order value.
        siteClassInfoExerciseDao = new SiteClassInfoExerciseDao(db);
        // Five tables point at site_exercise_info's site_id and site_exercise_id: detail,
        // standard, comments, class placement and team mapping. Of these, only the standard and
        // class placement links cascade on delete.
        siteExerciseInfoDao = new SiteExerciseInfoDao(db);
        // No upgrade step touches site_exercise_info_detail. Its parent site_exercise_info, by
        // contrast, gained three columns in cases 1 and 2.
        siteExerciseInfoDetailDao = new SiteExerciseInfoDetailDao(db);
        // The number of times the standard table is recreated depends on the stored version. A
        // stored 3 runs cases 4, 7 and 8, so three drops; a stored 6 runs cases 7 and 8, two
        // drops; a stored 8 runs one. Every path ends with the five-column key.
        siteExerciseInfoEvaluationStandardDao = new SiteExerciseInfoEvaluationStandardDao(db);
        // No upgrade step touches site_exercise_info_evaluation_standard_level, so its rows
        // survive every upgrade. The standard rows that refer to it are discarded by cases 4, 7
        // and 8.
        siteExerciseInfoEvaluationStandardLevelDao = new SiteExerciseInfoEvaluationStandardLevelDao(db);
        // Case 3 creates the comments table with the same columns, key and foreign key as CreateDB
        // does, so upgraded and fresh databases match for this table.
        siteExerciseInfoEvaluationCommentsDao = new SiteExerciseInfoEvaluationCommentsDao(db);
        // site_info declares site_status and permission_level as SMALLINT and the contact and
        // address fields as NOT NULL text. site_logo is the only nullable column, so every other
        // value must be set on insert.
        siteInfoDao = new SiteInfoDao(db);
        // The angle_configuration table this mapping refers to gained angle_range, derivation and
        // axis_id in case 7 with default 0. In a fresh schema those three are NOT NULL without a
        // default, so inserts must set them.
        teamAngleConfigurationMappingDao = new TeamAngleConfigurationMappingDao(db);
        // team_class_mapping has two indexes, one on site_id and site_class_id and one on team_id,
        // one for each of its two foreign keys.
        teamClassMappingDao = new TeamClassMappingDao(db);
        // team_exercise_mapping likewise has one index per foreign key, and no upgrade step
        // changes it.
        teamExerciseMappingDao = new TeamExerciseMappingDao(db);
        // team_info keeps team_logo nullable and every other column NOT NULL. Its index on site_id
        // covers the column that the cascade from site_info matches on.
        teamInfoDao = new TeamInfoDao(db);
        // The three human behaviors tables exist in any database at version 6 or later, made
        // either by CreateDB or by case 5. In human_behaviors_level, both level and
        // human_behaviors_level_scores are SMALLINT.
        humanBehaviorsLevelDao = new HumanBehaviorsLevelDao(db);
        // human_behaviors_type_name is declared VARCHAR(1024), wider than the VARCHAR(50) level
        // name in human_behaviors_level.
        humanBehaviorsTypeDao = new HumanBehaviorsTypeDao(db);
        // human_behaviors_record has indexes on the type id, on the level id, and on team_id with
        // tester_member_id, matching three of its four foreign keys.
        humanBehaviorsRecordDao = new HumanBehaviorsRecordDao(db);
        // This is the last assignment in the constructor. After it returns, Instance stores the
        // finished object in _instance.
        reportRecordDao = new ReportRecordDao(db);
    }

    /// <summary>
    /// Decides between a fresh install, no work, or a migration. The existence of the
    /// database_version table marks whether the schema was ever created.
    /// </summary>
    private void InitDB()
    {
        // database_version is created in the same batch as all other tables and gets its row
        // straight after. A missing table is therefore taken to mean no schema at all, and the
        // whole schema is built at the current version.
        if (db.isTableExists("database_version") == false)
        {
            // This log line is written before any table exists, so it appears even if schema
            // creation fails partway.
            Debug.Log("Create DB");
            // CreateDB builds every table in one executeQuery call and then inserts the version
            // row. It runs only when database_version is missing, so none of its CREATE TABLE
            // statements are tried again on an existing database.
            CreateDB();
            // A fresh schema already matches DATABASE_VERSION, so no upgrade steps run after
            // CreateDB.
            return;
        }

        // This reads the version stored in the existing database_version table, the row written by
        // CreateDB or by a previous upgrade.
        var version = databaseVersionDao.Get();
        // The check uses >= and not ==, so a database written by a newer build, for example stored
        // 10 against a constant of 9, is left as it is. No downgrade path exists.
        if (version.version >= DATABASE_VERSION)
        {
            // This message marks the branch where no schema change ran in this start. The other
            // two branches log "Create DB" or the "Upgrade DB" line instead, so the log shows
            // which of the three was taken.
            Debug.Log("Init DB success");
            // Returning here skips UpgradeDB, so the stored version row is not rewritten, and a
            // newer stored value such as 10 stays as it is.
            return;
        }

        // Only versions below DATABASE_VERSION get here. For example, a stored 6 runs the steps
        // for 6, 7 and 8, and then the stored version is set to 9.
        UpgradeDB(version.version);
    }

    /// <summary>
    /// Closes the shared connection and frees its resources. The order is close first, then
    /// release.
    /// </summary>
    public void Close()
    {
        // Instance keeps returning this same object after Close. A DAO used afterwards still holds
        // this db.
        db.closeDatabaseConnecting();
        // Close does not reset _instance, and the private constructor is the only place that calls
        // openDatabaseConnecting. So once both calls have run, nothing in this class opens the
        // database again.
        db.releaseDatabaseAllResources();
    }

    /// <summary>
    /// Migrates the schema from oldVersion to DATABASE_VERSION. Each case moves one version up and
    /// then jumps to the next case with goto case, so entering at the stored version runs every
    /// later step in order and stops at the break after case 8.
    /// </summary>
    private void UpgradeDB(short oldVersion)
    {
        // Logs both ends of the migration, for example "version 3 to 9", so the starting point can
        // be traced in the Unity log.
        Debug.Log("Upgrade DB : version " + oldVersion + " to " + DATABASE_VERSION);

        // The case labels are the stored version a step starts from. Case n turns version n into n
        // + 1, and the last step must lead to DATABASE_VERSION.
        switch (oldVersion)
        {
            // Both new columns are nullable, so SQLite can add them to a table that already has
            // rows without a default value.
            case 1:
                // One call passes two ALTER statements in a single string, separated by a
                // semicolon.
                db.executeQuery("ALTER TABLE site_exercise_info ADD description VARCHAR(1024) NULL;" +
                                "ALTER TABLE site_exercise_info ADD description_media VARCHAR(1024) NULL;");
                // Each step ends with goto case to the next one, because C# does not allow
                // implicit fall-through. Removing one of these would stop the upgrade early while
                // the version is still stamped as 9.
                goto case 2;
            // A database stored at version 2 enters here directly, and a version 1 database
            // arrives through goto case 2. From either start, cases 2 through 8 then run in order,
            // seven steps for a stored 2.
            case 2:
                // SQLite only accepts ALTER TABLE ADD of a NOT NULL column when a non-null default
                // is given. DEFAULT 0 also fills the column in rows that already exist.
                db.executeQuery("ALTER TABLE site_exercise_info ADD exercise_time INT NOT NULL DEFAULT 0;");
                // This jump carries the upgrade into case 3. Every case from 1 to 7 ends with such
                // a jump, and only case 8 ends with break.
                goto case 3;
            // This step adds columns to site_exercise_info_evaluation_standard, but case 4 drops
            // and recreates that table. On this path those ALTERs only matter until the next step
            // runs.
            case 3:
                // The NOT NULL columns again carry DEFAULT 0 so that existing rows can take them.
                // The new comments table is keyed on site, exercise and max_score, so each
                // exercise has at most one comment per max_score.
                db.executeQuery("ALTER TABLE member_evaluation_record ADD assist SMALLINT NOT NULL DEFAULT 0;\n" +
                                "ALTER TABLE site_exercise_info_evaluation_standard ADD evaluation_score DECIMAL(10,0) NOT NULL DEFAULT 0;" +
                                "ALTER TABLE site_exercise_info_evaluation_standard ADD evaluation_fix_level SMALLINT NOT NULL DEFAULT 0;" +
                                "ALTER TABLE site_exercise_info_evaluation_standard ADD evaluation_value_maxmin SMALLINT NOT NULL DEFAULT 0;\n" +
                                "CREATE TABLE site_exercise_info_evaluation_comments (\n" +
                                "  [site_id] VARCHAR(50) NOT NULL,\n" +
                                "  [site_exercise_id] VARCHAR(50) NOT NULL,\n" +
                                "  [max_score] DECIMAL(10,0) NOT NULL,\n" +
                                "  [min_score] DECIMAL(10,0) NOT NULL,\n" +
                                "  [evaluation_comment] VARCHAR(1024) NULL,\n" +
                                "  [evaluation_suggest] VARCHAR(1024) NULL,\n" +
                                "  PRIMARY KEY ([site_id], [site_exercise_id], [max_score]),\n" +
                                "  CONSTRAINT [fk_eval_comment_1]\n" +
                                "    FOREIGN KEY ([site_id] , [site_exercise_id])\n" +
                                "    REFERENCES site_exercise_info ([site_id] , [site_exercise_id])\n" +
                                "    ON DELETE NO ACTION\n" +
                                "    ON UPDATE NO ACTION)\n" +
                                ";\n");
                // Continue with the step for version 4.
                goto case 4;
            // The table is dropped and recreated instead of altered, because SQLite's ALTER TABLE
            // cannot change a primary key or add constraints. Every evaluation standard row stored
            // before this point is lost.
            case 4:
                // The drop has to come first, because CREATE TABLE fails while a table with the
                // same name exists.
                db.executeQuery("DROP TABLE site_exercise_info_evaluation_standard;");
                // This version of the table adds angle_configuration_id to the primary key, so one
                // exercise and level can hold one value per angle. It also adds a foreign key to
                // angle_configuration.
                db.executeQuery("CREATE TABLE site_exercise_info_evaluation_standard (\n" +
                                "  [site_id] VARCHAR(50) NOT NULL,\n" +
                                "  [site_exercise_id] VARCHAR(50) NOT NULL,\n" +
                                "  [angle_configuration_id] VARCHAR(50) NOT NULL,\n" +
                                "  [evaluation_level] SMALLINT NOT NULL,\n" +
                                "  [evaluation_value] DECIMAL(10,0) NOT NULL,\n" +
                                "  [evaluation_score] DECIMAL(10,0) NOT NULL DEFAULT 0,\n" +
                                "  [evaluation_fix_level] SMALLINT NOT NULL DEFAULT 0 ,\n" +
                                "  [evaluation_value_maxmin] SMALLINT NOT NULL DEFAULT 0,\n" +
                                "  PRIMARY KEY ([site_id], [site_exercise_id], [angle_configuration_id], [evaluation_level])\n" +
                                " ,\n" +
                                "  CONSTRAINT [fk_member_exercise_info_evaluation_standard_1]\n" +
                                "    FOREIGN KEY ([site_id] , [site_exercise_id])\n" +
                                "    REFERENCES site_exercise_info ([site_id] , [site_exercise_id])\n" +
                                "    ON DELETE CASCADE\n" +
                                "    ON UPDATE NO ACTION,\n" +
                                "  CONSTRAINT [fk_member_exercise_info_evaluation_standard_2]\n" +
                                "    FOREIGN KEY ([site_id] , [evaluation_level])\n" +
                                "    REFERENCES site_exercise_info_evaluation_standard_level ([site_id] , [evaluation_level])\n" +
                                "    ON DELETE NO ACTION\n" +
                                "    ON UPDATE NO ACTION,\n" +
                                "  CONSTRAINT [fk_member_exercise_info_evaluation_standard_3]\n" +
                                "    FOREIGN KEY ([site_id] , [angle_configuration_id])\n" +
                                "    REFERENCES angle_configuration ([site_id] , [angle_configuration_id])\n" +
                                "    ON DELETE NO ACTION\n" +
                                "    ON UPDATE NO ACTION)\n" +
                                ";\n" +
                                "\n" +
                                "CREATE INDEX [fk_member_exercise_info_evaluation_standard_2_idx] ON site_exercise_info_evaluation_standard ([site_id] ASC, [evaluation_level] ASC);\n" +
                                "CREATE INDEX [fk_member_exercise_info_evaluation_standard_3_idx] ON site_exercise_info_evaluation_standard ([site_id] ASC, [angle_configuration_id] ASC);\n");
                // The empty-string default exists only to satisfy NOT NULL on rows that already
                // exist. Those rows get '' as tester_member_id.
                db.executeQuery("ALTER TABLE member_evaluation_record ADD tester_member_id VARCHAR(50) NOT NULL DEFAULT '';");
                // Continue with the step for version 5.
                goto case 5;
            // device_version is dropped and recreated, so all stored firmware entries are lost and
            // must be filled in again.
            case 5:
                // The drop comes before the CREATE for the same name-clash reason as in case 4.
                db.executeQuery("DROP TABLE device_version;");
                // This definition matches CreateDB's device_version table column for column. After
                // this step, an upgraded and a freshly created database have the same
                // device_version table, keyed on device_version_id alone.
                db.executeQuery("CREATE TABLE device_version (\n" +
                                "  [device_version_id] INT NOT NULL,\n" +
                                "  [device_fw_version] VARCHAR(10) NOT NULL,\n" +
                                "  [file_path] VARCHAR(1024) NOT NULL,\n" +
                                "  [file_local_path] VARCHAR(1024) NOT NULL,\n" +
                                "  [downward_compatible_sw] VARCHAR(10) NOT NULL,\n" +
                                "  PRIMARY KEY ([device_version_id]))\n" +
                                ";");
                // These three tables and report_record are new in this step. They are created here
                // with the same definitions as in CreateDB, apart from report_name, which case 6
                // adds. Their foreign keys point at team_member_info, which already exists by this
                // version.
                db.executeQuery("--------------------------------------\n" +
                                "--`human_behaviors_level`\n" +
                                "--------------------------------------\n" +
                                "CREATE TABLE human_behaviors_level (\n" +
                                "  [human_behaviors_level_id] VARCHAR(50) NOT NULL,\n" +
                                "  [human_behaviors_type_id] VARCHAR(50) NOT NULL,\n" +
                                "  [level] SMALLINT NOT NULL,\n" +
                                "  [human_behaviors_level_name] VARCHAR(50) NOT NULL,\n" +
                                "  [human_behaviors_level_description] VARCHAR(1024) NOT NULL,\n" +
                                "  [human_behaviors_level_scores] SMALLINT NOT NULL,\n" +
                                "  PRIMARY KEY ([human_behaviors_level_id]))\n" +
                                ";\n" +
                                "\n" +
                                "\n" +
                                "--------------------------------------\n" +
                                "--`human_behaviors_type`\n" +
                                "--------------------------------------\n" +
                                "CREATE TABLE human_behaviors_type (\n" +
                                "  [human_behaviors_type_id] VARCHAR(50) NOT NULL,\n" +
                                "  [human_behaviors_type_name] VARCHAR(1024) NOT NULL,\n" +
                                "  PRIMARY KEY ([human_behaviors_type_id]))\n" +
                                ";\n" +
                                "\n" +
                                "\n" +
                                "--------------------------------------\n" +
                                "--`human_behaviors_record`\n" +
                                "--------------------------------------\n" +
                                "CREATE TABLE human_behaviors_record (\n" +
                                "  [team_id] VARCHAR(50) NOT NULL,\n" +
                                "  [member_id] VARCHAR(50) NOT NULL,\n" +
                                "  [human_behaviors_record_id] VARCHAR(50) NOT NULL,\n" +
                                "  [human_behaviors_type_id] VARCHAR(50) NOT NULL,\n" +
                                "  [human_behaviors_level_id] VARCHAR(50) NOT NULL,\n" +
                                "  [human_behaviors_record_datetime] DATETIME2(0) NOT NULL,\n" +
                                "  [tester_member_id] VARCHAR(50) NOT NULL,\n" +
                                "  [active_flag] SMALLINT NOT NULL,\n" +
                                "  [action_flag] SMALLINT NOT NULL,\n" +
                                "  PRIMARY KEY ([team_id], [member_id], [human_behaviors_record_id])\n" +
                                " ,\n" +
                                "  CONSTRAINT [fk_human_behaviors_record_1]\n" +
                                "    FOREIGN KEY ([human_behaviors_type_id])\n" +
                                "    REFERENCES human_behaviors_type ([human_behaviors_type_id])\n" +
                                "    ON DELETE NO ACTION\n" +
                                "    ON UPDATE NO ACTION,\n" +
                                "  CONSTRAINT [fk_human_behaviors_record_2]\n" +
                                "    FOREIGN KEY ([human_behaviors_level_id])\n" +
                                "    REFERENCES human_behaviors_level ([human_behaviors_level_id])\n" +
                                "    ON DELETE NO ACTION\n" +
                                "    ON UPDATE NO ACTION,\n" +
                                "  CONSTRAINT [fk_human_behaviors_record_3]\n" +
                                "    FOREIGN KEY ([team_id] , [member_id])\n" +
                                "    REFERENCES team_member_info ([team_id] , [member_id])\n" +
                                "    ON DELETE NO ACTION\n" +
                                "    ON UPDATE NO ACTION,\n" +
                                "  CONSTRAINT [fk_human_behaviors_record_4]\n" +
                                "    FOREIGN KEY ([team_id] , [tester_member_id])\n" +
                                "    REFERENCES team_member_info ([team_id] , [member_id])\n" +
                                "    ON DELETE NO ACTION\n" +
                                "    ON UPDATE NO ACTION)\n" +
                                ";\n" +
                                "\n" +
                                "CREATE INDEX [fk_human_behaviors_record_1_idx] ON human_behaviors_record ([human_behaviors_type_id] ASC);\n" +
                                "CREATE INDEX [fk_human_behaviors_record_2_idx] ON human_behaviors_record ([human_behaviors_level_id] ASC);\n" +
                                "CREATE INDEX [fk_human_behaviors_record_4_idx] ON human_behaviors_record ([team_id] ASC, [tester_member_id] ASC);\n" +
                                "\n" +
                                "\n" +
                                "--------------------------------------\n" +
                                "--`report_record`\n" +
                                "--------------------------------------\n" +
                                "CREATE TABLE report_record (\n" +
                                "  [team_id] VARCHAR(50) NOT NULL,\n" +
                                "  [member_id] VARCHAR(50) NOT NULL,\n" +
                                "  [report_record_id] VARCHAR(50) NOT NULL,\n" +
                                "  [report_order] SMALLINT NOT NULL,\n" +
                                "  [report_datetime] DATETIME2(0) NOT NULL,\n" +
                                "  [record_file_id] VARCHAR(50) NULL,\n" +
                                "  [human_behaviors_record_id] VARCHAR(50) NULL,\n" +
                                "  [tester_member_id] VARCHAR(50) NOT NULL,\n" +
                                "  [active_flag] SMALLINT NOT NULL,\n" +
                                "  [action_flag] SMALLINT NOT NULL,\n" +
                                "  PRIMARY KEY ([team_id], [member_id], [report_record_id], [report_order])\n" +
                                " ,\n" +
                                "  CONSTRAINT [fk_report_record_1]\n" +
                                "    FOREIGN KEY ([team_id] , [member_id])\n" +
                                "    REFERENCES team_member_info ([team_id] , [member_id])\n" +
                                "    ON DELETE NO ACTION\n" +
                                "    ON UPDATE NO ACTION,\n" +
                                "  CONSTRAINT [fk_report_record_2]\n" +
                                "    FOREIGN KEY ([team_id] , [tester_member_id])\n" +
                                "    REFERENCES team_member_info ([team_id] , [member_id])\n" +
                                "    ON DELETE NO ACTION\n" +
                                "    ON UPDATE NO ACTION)\n" +
                                ";\n" +
                                "\n" +
                                "CREATE INDEX [fk_report_record_2_idx] ON report_record ([team_id] ASC, [tester_member_id] ASC);");
                // Continue with the step for version 6.
                goto case 6;
            // A database stored at version 6 starts here and runs cases 6, 7 and 8, three steps,
            // before being stamped 9. A stored 5 reaches this case only after case 5 has created
            // report_record.
            case 6:
                // Both columns are NOT NULL, so each gets a default (0 and '') for rows that
                // already exist. report_record exists here because case 5 created it.
                db.executeQuery("ALTER TABLE site_info ADD site_report_form SMALLINT NOT NULL DEFAULT 0; \n" +
                                "ALTER TABLE report_record ADD report_name VARCHAR(1024) NOT NULL DEFAULT '';");
                // Continue with the step for version 7.
                goto case 7;
            // This step recreates the evaluation standard table a second time, adding
            // evaluation_eigenvalues_id, evaluation_method_id and evaluation_order, and then adds
            // three columns to angle_configuration. Existing standard rows are discarded again.
            case 7:
                // The DROP statement and the CREATE statement are joined in one string. The lines
                // starting with -- are SQL comments, so SQLite skips them.
                db.executeQuery("DROP TABLE site_exercise_info_evaluation_standard;" +
                                "--------------------------------------\n" +
                                "--`site_exercise_info_evaluation_standard`\n" +
                                "--------------------------------------\n" +
                                "CREATE TABLE site_exercise_info_evaluation_standard (\n" +
                                "  [site_id] VARCHAR(50) NOT NULL,\n" +
                                "  [site_exercise_id] VARCHAR(50) NOT NULL,\n" +
                                "  [angle_configuration_id] VARCHAR(50) NOT NULL,\n" +
                                "  [evaluation_level] SMALLINT NOT NULL,\n" +
                                "  [evaluation_value] DECIMAL(10,0) NOT NULL,\n" +
                                "  [evaluation_score] DECIMAL(10,0) NOT NULL DEFAULT 0,\n" +
                                "  [evaluation_fix_level] SMALLINT NOT NULL DEFAULT 0 ,\n" +
                                "  `evaluation_eigenvalues_id` TINYINT(1) NOT NULL DEFAULT 1,\n" +
                                "  `evaluation_method_id` TINYINT(1) NOT NULL DEFAULT 0,\n" +
                                "  `evaluation_order` TINYINT(1) NOT NULL DEFAULT 0,\n" +
                                "  PRIMARY KEY ([site_id], [site_exercise_id], [angle_configuration_id], [evaluation_level])\n" +
                                " ,\n" +
                                "  CONSTRAINT [fk_member_exercise_info_evaluation_standard_1]\n" +
                                "    FOREIGN KEY ([site_id] , [site_exercise_id])\n" +
                                "    REFERENCES site_exercise_info ([site_id] , [site_exercise_id])\n" +
                                "    ON DELETE CASCADE\n" +
                                "    ON UPDATE NO ACTION,\n" +
                                "  CONSTRAINT [fk_member_exercise_info_evaluation_standard_2]\n" +
                                "    FOREIGN KEY ([site_id] , [evaluation_level])\n" +
                                "    REFERENCES site_exercise_info_evaluation_standard_level ([site_id] , [evaluation_level])\n" +
                                "    ON DELETE NO ACTION\n" +
                                "    ON UPDATE NO ACTION,\n" +
                                "  CONSTRAINT [fk_member_exercise_info_evaluation_standard_3]\n" +
                                "    FOREIGN KEY ([site_id] , [angle_configuration_id])\n" +
                                "    REFERENCES angle_configuration ([site_id] , [angle_configuration_id])\n" +
                                "    ON DELETE NO ACTION\n" +
                                "    ON UPDATE NO ACTION)\n" +
                                ";\n" +
                                "\n" +
                                "CREATE INDEX [fk_member_exercise_info_evaluation_standard_2_idx] ON site_exercise_info_evaluation_standard ([site_id] ASC, [evaluation_level] ASC);\n" +
                                "CREATE INDEX [fk_member_exercise_info_evaluation_standard_3_idx] ON site_exercise_info_evaluation_standard ([site_id] ASC, [angle_configuration_id] ASC);\n" +
                                "\n" + 
                                "ALTER TABLE angle_configuration ADD angle_range TINYINT(1) NOT NULL DEFAULT 0; \n" + 
                                "ALTER TABLE angle_configuration ADD derivation TINYINT(1) NOT NULL DEFAULT 0; \n" + 
                                "ALTER TABLE angle_configuration ADD axis_id TINYINT(1) NOT NULL DEFAULT 0; \n"

                                                );


                // Continue with the step for version 8.
                goto case 8;
            // This last step recreates the table once more, only to add evaluation_order to the
            // primary key. That allows several rows for the same site, exercise, angle and level,
            // told apart by evaluation_order.
            case 8:
                // Dropping the table is the only way to change the primary key in SQLite, so the
                // standard rows are lost a third time when upgrading through this step.
                db.executeQuery("DROP TABLE site_exercise_info_evaluation_standard;" +
                                "--------------------------------------\n" +
                                "--`site_exercise_info_evaluation_standard`\n" +
                                "--------------------------------------\n" +
                                "CREATE TABLE site_exercise_info_evaluation_standard (\n" +
                                "  [site_id] VARCHAR(50) NOT NULL,\n" +
                                "  [site_exercise_id] VARCHAR(50) NOT NULL,\n" +
                                "  [angle_configuration_id] VARCHAR(50) NOT NULL,\n" +
                                "  [evaluation_level] SMALLINT NOT NULL,\n" +
                                "  [evaluation_value] DECIMAL(10,0) NOT NULL,\n" +
                                "  [evaluation_score] DECIMAL(10,0) NOT NULL DEFAULT 0,\n" +
                                "  [evaluation_fix_level] SMALLINT NOT NULL DEFAULT 0 ,\n" +
                                "  `evaluation_eigenvalues_id` TINYINT(1) NOT NULL DEFAULT 1,\n" +
                                "  `evaluation_method_id` TINYINT(1) NOT NULL DEFAULT 0,\n" +
                                "  `evaluation_order` TINYINT(1) NOT NULL DEFAULT 0,\n" +
                                "  PRIMARY KEY ([site_id], [site_exercise_id], [angle_configuration_id], [evaluation_level], [evaluation_order])\n" +
                                " ,\n" +
                                "  CONSTRAINT [fk_member_exercise_info_evaluation_standard_1]\n" +
                                "    FOREIGN KEY ([site_id] , [site_exercise_id])\n" +
                                "    REFERENCES site_exercise_info ([site_id] , [site_exercise_id])\n" +
                                "    ON DELETE CASCADE\n" +
                                "    ON UPDATE NO ACTION,\n" +
                                "  CONSTRAINT [fk_member_exercise_info_evaluation_standard_2]\n" +
                                "    FOREIGN KEY ([site_id] , [evaluation_level])\n" +
                                "    REFERENCES site_exercise_info_evaluation_standard_level ([site_id] , [evaluation_level])\n" +
                                "    ON DELETE NO ACTION\n" +
                                "    ON UPDATE NO ACTION,\n" +
                                "  CONSTRAINT [fk_member_exercise_info_evaluation_standard_3]\n" +
                                "    FOREIGN KEY ([site_id] , [angle_configuration_id])\n" +
                                "    REFERENCES angle_configuration ([site_id] , [angle_configuration_id])\n" +
                                "    ON DELETE NO ACTION\n" +
                                "    ON UPDATE NO ACTION)\n" +
                                ";\n" +
                                "\n" +
                                "CREATE INDEX [fk_member_exercise_info_evaluation_standard_2_idx] ON site_exercise_info_evaluation_standard ([site_id] ASC, [evaluation_level] ASC);\n" +
                                "CREATE INDEX [fk_member_exercise_info_evaluation_standard_3_idx] ON site_exercise_info_evaluation_standard ([site_id] ASC, [angle_configuration_id] ASC);\n"
                                                );

                // Case 8 is the final step. When DATABASE_VERSION is raised, this break must
                // become goto case 9, and a case 9 must be added.
                break;
            // Any stored value without a case, such as 0 or a negative number, makes no schema
            // change. The stored version is still set below.
            default:
                // The default branch changes no table, but execution still reaches UpdateVersion
                // below. For example, a stored 0 is replaced by 9 with the schema unchanged.
                // Stored values of DATABASE_VERSION or more never get here, because InitDB returns
                // before calling UpgradeDB.
                break;
        }

        // The version is written only after all steps ran. If a step throws, the old version
        // stays, and the next start retries from that version.
        databaseVersionDao.UpdateVersion(oldVersion, DATABASE_VERSION);
    }

    /// <summary>
    /// Builds the full schema for a new install. The result must equal what UpgradeDB produces from
    /// version 1. For example, report_record here already has report_name, the column that case 6
    /// adds.
    /// </summary>
    private void CreateDB()
    {
        // site_info
        db.executeQuery("--------------------------------------\n" +
                        "--`site_info`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE site_info (\n" +
                        "  [site_id] VARCHAR(50) NOT NULL,\n" +
                        "  [site_name] VARCHAR(128) NOT NULL,\n" +
                        "  [site_url] VARCHAR(1024) NOT NULL,\n" +
                        "  [site_logo] VARCHAR(1024) NULL ,\n" +
                        "  [site_status] SMALLINT NOT NULL ,\n" +
                        "  [site_country] VARCHAR(128) NOT NULL,\n" +
                        "  [site_address] VARCHAR(1024) NOT NULL,\n" +
                        "  [contact_email] VARCHAR(128) NOT NULL,\n" +
                        "  [contact_name] VARCHAR(128) NOT NULL,\n" +
                        "  [permission_level] SMALLINT NOT NULL ,\n" +
                        "  [create_datetime] DATETIME2(0) NOT NULL,\n" +
                        "  [site_report_form] SMALLINT NOT NULL,\n" +
                        "  PRIMARY KEY ([site_id]))\n" +
                        ";\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`member_info`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE member_info (\n" +
                        "  [member_id] VARCHAR(50) NOT NULL,\n" +
                        "  [email] VARCHAR(128) NOT NULL,\n" +
                        "  PRIMARY KEY ([member_id]))\n" +
                        ";\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`team_info`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE team_info (\n" +
                        "  [team_id] VARCHAR(50) NOT NULL,\n" +
                        "  [team_name] VARCHAR(128) NOT NULL,\n" +
                        "  [team_url] VARCHAR(1024) NOT NULL,\n" +
                        "  [team_logo] VARCHAR(1024) NULL,\n" +
                        "  [team_status] SMALLINT NOT NULL ,\n" +
                        "  [team_country] VARCHAR(128) NOT NULL,\n" +
                        "  [team_address] VARCHAR(1024) NOT NULL,\n" +
                        "  [contact_email] VARCHAR(128) NOT NULL,\n" +
                        "  [contact_name] VARCHAR(128) NOT NULL,\n" +
                        "  [site_id] VARCHAR(50) NOT NULL,\n" +
                        "  [permission_level] SMALLINT NOT NULL ,\n" +
                        "  [create_datetime] DATETIME2(0) NOT NULL\n" +
                        " ,\n" +
                        "  PRIMARY KEY ([team_id]),\n" +
                        "  CONSTRAINT [fk_team_info_1]\n" +
                        "    FOREIGN KEY ([site_id])\n" +
                        "    REFERENCES site_info ([site_id])\n" +
                        "    ON DELETE CASCADE\n" +
                        "    ON UPDATE CASCADE)\n" +
                        ";\n" +
                        "\n" +
                        "CREATE INDEX [fk_team_info_1_idx] ON team_info ([site_id] ASC);\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`initial_pose`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE initial_pose (\n" +
                        "  [initial_pose_id] SMALLINT NOT NULL,\n" +
                        "  [initial_pose_name] VARCHAR(50) NOT NULL,\n" +
                        "  PRIMARY KEY ([initial_pose_id]))\n" +
                        ";\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`team_member_info`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE team_member_info (\n" +
                        "  [team_id] VARCHAR(50) NOT NULL,\n" +
                        "  [member_id] VARCHAR(50) NOT NULL,\n" +
                        "  [member_identity] SMALLINT NOT NULL ,\n" +
                        "  [password] VARCHAR(512) NOT NULL,\n" +
                        "  [name] VARCHAR(128) NOT NULL,\n" +
                        "  [gender] SMALLINT NOT NULL ,\n" +
                        "  [photo] VARCHAR(1024) NULL,\n" +
                        "  [app_version] VARCHAR(32) NOT NULL,\n" +
                        "  [create_datetime] DATETIME2(0) NOT NULL,\n" +
                        "  [action_flag] SMALLINT NOT NULL\n" +
                        " ,\n" +
                        "  PRIMARY KEY ([team_id], [member_id]),\n" +
                        "  CONSTRAINT [fk_member_team_mapping_1]\n" +
                        "    FOREIGN KEY ([member_id])\n" +
                        "    REFERENCES member_info ([member_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION,\n" +
                        "  CONSTRAINT [fk_member_team_mapping_2]\n" +
                        "    FOREIGN KEY ([team_id])\n" +
                        "    REFERENCES team_info ([team_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION)\n" +
                        ";\n" +
                        "\n" +
                        "CREATE INDEX [fk_member_site__team_mapping_3_idx] ON team_member_info ([team_id] ASC);\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`member_record_file`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE member_record_file (\n" +
                        "  [team_id] VARCHAR(50) NOT NULL,\n" +
                        "  [member_id] VARCHAR(50) NOT NULL,\n" +
                        "  [record_file_id] VARCHAR(50) NOT NULL,\n" +
                        "  [record_name] VARCHAR(128) NOT NULL,\n" +
                        "  [initial_pose_id] SMALLINT NOT NULL DEFAULT 0,\n" +
                        "  [start_datetime] DATETIME2(0) NOT NULL,\n" +
                        "  [end_datetime] DATETIME2(0) NOT NULL,\n" +
                        "  [time_offset] DECIMAL(9,2) NOT NULL,\n" +
                        "  [active_flag] SMALLINT NOT NULL ,\n" +
                        "  [action_flag] SMALLINT NOT NULL\n" +
                        " ,\n" +
                        "  PRIMARY KEY ([team_id], [member_id], [record_file_id]),\n" +
                        "  CONSTRAINT [fk_member_record_file_1]\n" +
                        "    FOREIGN KEY ([initial_pose_id])\n" +
                        "    REFERENCES initial_pose ([initial_pose_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE CASCADE,\n" +
                        "  CONSTRAINT [fk_member_record_file_2]\n" +
                        "    FOREIGN KEY ([team_id] , [member_id])\n" +
                        "    REFERENCES team_member_info ([team_id] , [member_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION)\n" +
                        ";\n" +
                        "\n" +
                        "CREATE INDEX [fk_member_record_file_idx] ON member_record_file ([initial_pose_id] ASC);\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`member_record_file_detail`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE member_record_file_detail (\n" +
                        "  [team_id] VARCHAR(50) NOT NULL,\n" +
                        "  [member_id] VARCHAR(50) NOT NULL,\n" +
                        "  [record_file_id] VARCHAR(50) NOT NULL,\n" +
                        "  [data_type] SMALLINT NOT NULL ,\n" +
                        "  [clothing_type] SMALLINT NOT NULL ,\n" +
                        "  [file_name] VARCHAR(128) NOT NULL,\n" +
                        "  [file_path] VARCHAR(1024) NOT NULL,\n" +
                        "  [file_size] BIGINT NOT NULL,\n" +
                        "  [active_flag] SMALLINT NOT NULL ,\n" +
                        "  [action_flag] SMALLINT NOT NULL,\n" +
                        "  PRIMARY KEY ([team_id], [member_id], [record_file_id], [data_type], [clothing_type]),\n" +
                        "  CONSTRAINT [fk_member_record_file_detail_1]\n" +
                        "    FOREIGN KEY ([team_id] , [member_id] , [record_file_id])\n" +
                        "    REFERENCES member_record_file ([team_id] , [member_id] , [record_file_id])\n" +
                        "    ON DELETE CASCADE\n" +
                        "    ON UPDATE CASCADE)\n" +
                        ";\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`site_exercise_info`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE site_exercise_info (\n" +
                        "  [site_id] VARCHAR(50) NOT NULL,\n" +
                        "  [site_exercise_id] VARCHAR(50) NOT NULL,\n" +
                        "  [exercise_name] VARCHAR(128) NOT NULL,\n" +
                        "  [initial_pose_id] SMALLINT NOT NULL DEFAULT 0,\n" +
                        "  [create_datetime] DATETIME2(0) NOT NULL,\n" +
                        "  [active_flag] SMALLINT NOT NULL ,\n" +
                        "  [action_flag] SMALLINT NOT NULL,\n" +
                        "  [description] VARCHAR(1024) NULL,\n" +
                        "  [description_media] VARCHAR(1024) NULL,\n" +
                        "  [exercise_time] INT NOT NULL\n" +
                        " ,\n" +
                        "  PRIMARY KEY ([site_id], [site_exercise_id]),\n" +
                        "  CONSTRAINT [fk_member_exercise_info_1]\n" +
                        "    FOREIGN KEY ([initial_pose_id])\n" +
                        "    REFERENCES initial_pose ([initial_pose_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION,\n" +
                        "  CONSTRAINT [fk_member_exercise_info_2]\n" +
                        "    FOREIGN KEY ([site_id])\n" +
                        "    REFERENCES site_info ([site_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION)\n" +
                        ";\n" +
                        "\n" +
                        "CREATE INDEX [fk_member_exercise_info_2_idx1] ON site_exercise_info ([initial_pose_id] ASC);\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`site_class_info`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE site_class_info (\n" +
                        "  [site_id] VARCHAR(50) NOT NULL,\n" +
                        "  [site_class_id] VARCHAR(50) NOT NULL,\n" +
                        "  [class_name] VARCHAR(128) NOT NULL,\n" +
                        "  [description] VARCHAR(1024) NULL,\n" +
                        "  [create_datetime] DATETIME2(0) NOT NULL\n" +
                        " ,\n" +
                        "  PRIMARY KEY ([site_id], [site_class_id]),\n" +
                        "  CONSTRAINT [fk_member_class_info_1]\n" +
                        "    FOREIGN KEY ([site_id])\n" +
                        "    REFERENCES site_info ([site_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE CASCADE)\n" +
                        ";\n" +
                        "\n" +
                        "CREATE INDEX [fk_member_class_info_1_idx] ON site_class_info ([site_id] ASC);\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`site_class_info_exercise`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE site_class_info_exercise (\n" +
                        "  [site_id] VARCHAR(50) NOT NULL,\n" +
                        "  [site_class_id] VARCHAR(50) NOT NULL,\n" +
                        "  [site_exercise_id] VARCHAR(50) NOT NULL,\n" +
                        "  [exercise_order] SMALLINT NOT NULL\n" +
                        " ,\n" +
                        "  PRIMARY KEY ([site_id], [site_class_id], [site_exercise_id]),\n" +
                        "  CONSTRAINT [fk_member_class_exe_mapping_1]\n" +
                        "    FOREIGN KEY ([site_id] , [site_class_id])\n" +
                        "    REFERENCES site_class_info ([site_id] , [site_class_id])\n" +
                        "    ON DELETE CASCADE\n" +
                        "    ON UPDATE CASCADE,\n" +
                        "  CONSTRAINT [fk_member_class_exe_mapping_2]\n" +
                        "    FOREIGN KEY ([site_id] , [site_exercise_id])\n" +
                        "    REFERENCES site_exercise_info ([site_id] , [site_exercise_id])\n" +
                        "    ON DELETE CASCADE\n" +
                        "    ON UPDATE CASCADE)\n" +
                        ";\n" +
                        "\n" +
                        "CREATE INDEX [fk_member_class_exe_mapping_2_idx] ON site_class_info_exercise ([site_id] ASC, [site_exercise_id] ASC);\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`team_class_mapping`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE team_class_mapping (\n" +
                        "  [site_id] VARCHAR(50) NOT NULL,\n" +
                        "  [team_id] VARCHAR(50) NOT NULL,\n" +
                        "  [site_class_id] VARCHAR(50) NOT NULL,\n" +
                        "  PRIMARY KEY ([site_id], [team_id], [site_class_id])\n" +
                        " ,\n" +
                        "  CONSTRAINT [fk_team_class_mapping_1]\n" +
                        "    FOREIGN KEY ([site_id] , [site_class_id])\n" +
                        "    REFERENCES site_class_info ([site_id] , [site_class_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION,\n" +
                        "  CONSTRAINT [fk_team_class_mapping_2]\n" +
                        "    FOREIGN KEY ([team_id])\n" +
                        "    REFERENCES team_info ([team_id])\n" +
                        "    ON DELETE CASCADE\n" +
                        "    ON UPDATE CASCADE)\n" +
                        ";\n" +
                        "\n" +
                        "CREATE INDEX [fk_team_class_mapping_1_idx] ON team_class_mapping ([site_id] ASC, [site_class_id] ASC);\n" +
                        "CREATE INDEX [fk_team_class_mapping_2_idx] ON team_class_mapping ([team_id] ASC);\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`member_evaluation_record`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE member_evaluation_record (\n" +
                        "  [team_id] VARCHAR(50) NOT NULL,\n" +
                        "  [member_id] VARCHAR(50) NOT NULL ,\n" +
                        "  [record_file_id] VARCHAR(50) NOT NULL,\n" +
                        "  [site_id] VARCHAR(50) NOT NULL,\n" +
                        "  [site_class_id] VARCHAR(50) NOT NULL,\n" +
                        "  [site_exercise_id] VARCHAR(50) NOT NULL,\n" +
                        "  [eval_datetime] DATETIME2(0) NOT NULL ,\n" +
                        "  [active_flag] SMALLINT NOT NULL ,\n" +
                        "  [action_flag] SMALLINT NOT NULL,\n" +
                        "  [assist] SMALLINT NOT NULL,\n" +
                        "  [tester_member_id] VARCHAR(50) NOT NULL\n" +
                        " ,\n" +
                        "  PRIMARY KEY ([team_id], [member_id], [record_file_id]),\n" +
                        "  CONSTRAINT [fk_member_eval_record_file_1]\n" +
                        "    FOREIGN KEY ([site_id] , [site_class_id] , [site_exercise_id])\n" +
                        "    REFERENCES site_class_info_exercise ([site_id] , [site_class_id] , [site_exercise_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION,\n" +
                        "  CONSTRAINT [fk_member_eval_record_file_2]\n" +
                        "    FOREIGN KEY ([team_id] , [member_id] , [record_file_id])\n" +
                        "    REFERENCES member_record_file ([team_id] , [member_id] , [record_file_id])\n" +
                        "    ON DELETE CASCADE\n" +
                        "    ON UPDATE CASCADE)\n" +
                        ";\n" +
                        "\n" +
                        "CREATE INDEX [fk_member_eval_record_file_2_idx] ON member_evaluation_record ([site_id] ASC, [site_class_id] ASC, [site_exercise_id] ASC);\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`device_version`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE device_version (\n" +
                        "  [device_version_id] INT NOT NULL,\n" +
                        "  [device_fw_version] VARCHAR(10) NOT NULL,\n" +
                        "  [file_path] VARCHAR(1024) NOT NULL,\n" +
                        "  [file_local_path] VARCHAR(1024) NOT NULL,\n" +
                        "  [downward_compatible_sw] VARCHAR(10) NOT NULL,\n" +
                        "  PRIMARY KEY ([device_version_id]))\n" +
                        ";\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`site_exercise_info_detail`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE site_exercise_info_detail (\n" +
                        "  [site_id] VARCHAR(50) NOT NULL,\n" +
                        "  [site_exercise_id] VARCHAR(50) NOT NULL,\n" +
                        "  [data_type] SMALLINT NOT NULL ,\n" +
                        "  [clothing_type] SMALLINT NOT NULL ,\n" +
                        "  [file_name] VARCHAR(128) NOT NULL,\n" +
                        "  [file_path] VARCHAR(1024) NOT NULL,\n" +
                        "  [file_size] BIGINT NOT NULL,\n" +
                        "  [active_flag] SMALLINT NOT NULL ,\n" +
                        "  [action_flag] SMALLINT NOT NULL,\n" +
                        "  PRIMARY KEY ([site_id], [site_exercise_id], [data_type], [clothing_type]),\n" +
                        "  CONSTRAINT [fk_member_exe_detail_1]\n" +
                        "    FOREIGN KEY ([site_id] , [site_exercise_id])\n" +
                        "    REFERENCES site_exercise_info ([site_id] , [site_exercise_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION)\n" +
                        ";\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`site_exercise_info_evaluation_standard_level`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE site_exercise_info_evaluation_standard_level (\n" +
                        "  [site_id] VARCHAR(50) NOT NULL,\n" +
                        "  [evaluation_level] SMALLINT NOT NULL,\n" +
                        "  [evaluation_level_name] VARCHAR(50) NOT NULL,\n" +
                        "  PRIMARY KEY ([site_id], [evaluation_level]),\n" +
                        "  CONSTRAINT [fk_member_exercise_info_evaluation_standard_level_1]\n" +
                        "    FOREIGN KEY ([site_id])\n" +
                        "    REFERENCES site_info ([site_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION)\n" +
                        ";\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`angle_configuration`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE angle_configuration (\n" +
                        "  [site_id] VARCHAR(50) NOT NULL,\n" +
                        "  [angle_configuration_id] VARCHAR(50) NOT NULL,\n" +
                        "  [angle_group_name] VARCHAR(50) NOT NULL,\n" +
                        "  [angle_name] VARCHAR(50) NOT NULL,\n" +
                        "  [angle_type_id] SMALLINT NOT NULL,\n" +
                        "  [vector_id_1] SMALLINT NOT NULL,\n" +
                        "  [plane_id_1] SMALLINT NOT NULL,\n" +
                        "  [quaternion_position_id_1] SMALLINT NOT NULL,\n" +
                        "  [vector_id_2] SMALLINT NOT NULL,\n" +
                        "  [quaternion_position_id_2] SMALLINT NOT NULL,\n" +
                        "  [direction_id] SMALLINT NOT NULL,\n" +
                        "   `angle_range` TINYINT(1) NOT NULL,\n" +
                        "   `derivation` TINYINT(1) NOT NULL,\n" +
                        "   `axis_id` TINYINT(1) NOT NULL,  PRIMARY KEY ([site_id], [angle_configuration_id]),\n" +
                        "  CONSTRAINT [fk_angle_configuration_1]\n" +
                        "    FOREIGN KEY ([site_id])\n" +
                        "    REFERENCES site_info ([site_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION)\n" +
                        ";\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`site_exercise_info_evaluation_standard`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE site_exercise_info_evaluation_standard (\n" +
                        "  [site_id] VARCHAR(50) NOT NULL,\n" +
                        "  [site_exercise_id] VARCHAR(50) NOT NULL,\n" +
                        "  [angle_configuration_id] VARCHAR(50) NOT NULL,\n" +
                        "  [evaluation_level] SMALLINT NOT NULL,\n" +
                        "  [evaluation_value] DECIMAL(10,0) NOT NULL,\n" +
                        "  [evaluation_score] DECIMAL(10,0) NOT NULL DEFAULT 0,\n" +
                        "  [evaluation_fix_level] SMALLINT NOT NULL DEFAULT 0 ,\n" +
                        "  `evaluation_eigenvalues_id` TINYINT(1) NOT NULL DEFAULT 1,\n" +
                        "  `evaluation_method_id` TINYINT(1) NOT NULL DEFAULT 0,\n" +
                        "  `evaluation_order` TINYINT(1) NOT NULL DEFAULT 0,\n" +
                        "  PRIMARY KEY ([site_id], [site_exercise_id], [angle_configuration_id], [evaluation_level], evaluation_order)\n" +
                        " ,\n" +
                        "  CONSTRAINT [fk_member_exercise_info_evaluation_standard_1]\n" +
                        "    FOREIGN KEY ([site_id] , [site_exercise_id])\n" +
                        "    REFERENCES site_exercise_info ([site_id] , [site_exercise_id])\n" +
                        "    ON DELETE CASCADE\n" +
                        "    ON UPDATE NO ACTION,\n" +
                        "  CONSTRAINT [fk_member_exercise_info_evaluation_standard_2]\n" +
                        "    FOREIGN KEY ([site_id] , [evaluation_level])\n" +
                        "    REFERENCES site_exercise_info_evaluation_standard_level ([site_id] , [evaluation_level])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION,\n" +
                        "  CONSTRAINT [fk_member_exercise_info_evaluation_standard_3]\n" +
                        "    FOREIGN KEY ([site_id] , [angle_configuration_id])\n" +
                        "    REFERENCES angle_configuration ([site_id] , [angle_configuration_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION)\n" +
                        ";\n" +
                        "\n" +
                        "CREATE INDEX [fk_member_exercise_info_evaluation_standard_2_idx] ON site_exercise_info_evaluation_standard ([site_id] ASC, [evaluation_level] ASC);\n" +
                        "CREATE INDEX [fk_member_exercise_info_evaluation_standard_3_idx] ON site_exercise_info_evaluation_standard ([site_id] ASC, [angle_configuration_id] ASC);\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`device_info`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE device_info (\n" +
                        "  [member_id] VARCHAR(50) NOT NULL,\n" +
                        "  [device_serial_number] VARCHAR(15) NOT NULL,\n" +
                        "  [device_fw_version] VARCHAR(10) NOT NULL,\n" +
                        "  [last_datetime] DATETIME2(0) NOT NULL,\n" +
                        "  [action_flag] SMALLINT NOT NULL,\n" +
                        "  PRIMARY KEY ([member_id], [device_serial_number]),\n" +
                        "  CONSTRAINT [fk_device_info_1]\n" +
                        "    FOREIGN KEY ([member_id])\n" +
                        "    REFERENCES member_info ([member_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION)\n" +
                        ";\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`team_exercise_mapping`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE team_exercise_mapping (\n" +
                        "  [site_id] VARCHAR(50) NOT NULL,\n" +
                        "  [team_id] VARCHAR(50) NOT NULL,\n" +
                        "  [site_exercise_id] VARCHAR(50) NOT NULL,\n" +
                        "  PRIMARY KEY ([site_id], [team_id], [site_exercise_id])\n" +
                        " ,\n" +
                        "  CONSTRAINT [fk_team_exercise_mapping_1]\n" +
                        "    FOREIGN KEY ([site_id] , [site_exercise_id])\n" +
                        "    REFERENCES site_exercise_info ([site_id] , [site_exercise_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION,\n" +
                        "  CONSTRAINT [fk_team_exercise_mapping_2]\n" +
                        "    FOREIGN KEY ([team_id])\n" +
                        "    REFERENCES team_info ([team_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION)\n" +
                        ";\n" +
                        "\n" +
                        "CREATE INDEX [fk_team_exercise_mapping_1_idx] ON team_exercise_mapping ([site_id] ASC, [site_exercise_id] ASC);\n" +
                        "CREATE INDEX [fk_team_exercise_mapping_2_idx] ON team_exercise_mapping ([team_id] ASC);\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`team_angle_configuration_mapping`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE team_angle_configuration_mapping (\n" +
                        "  [site_id] VARCHAR(50) NOT NULL,\n" +
                        "  [team_id] VARCHAR(50) NOT NULL,\n" +
                        "  [angle_configuration_id] VARCHAR(50) NOT NULL,\n" +
                        "  PRIMARY KEY ([site_id], [team_id], [angle_configuration_id])\n" +
                        " ,\n" +
                        "  CONSTRAINT [fk_team_angle_configuration_mapping_2]\n" +
                        "    FOREIGN KEY ([team_id])\n" +
                        "    REFERENCES team_info ([team_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION,\n" +
                        "  CONSTRAINT [fk_team_angle_configuration_mapping_1]\n" +
                        "    FOREIGN KEY ([site_id] , [angle_configuration_id])\n" +
                        "    REFERENCES angle_configuration ([site_id] , [angle_configuration_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION)\n" +
                        ";\n" +
                        "\n" +
                        "CREATE INDEX [fk_team_angle_configuration_mapping_2_idx] ON team_angle_configuration_mapping ([team_id] ASC);\n" +
                        "CREATE INDEX [fk_team_angle_configuration_mapping_1_idx] ON team_angle_configuration_mapping ([site_id] ASC, [angle_configuration_id] ASC);\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`site_member_info`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE site_member_info (\n" +
                        "  [site_id] VARCHAR(50) NOT NULL,\n" +
                        "  [member_id] VARCHAR(50) NOT NULL,\n" +
                        "  [member_identity] SMALLINT NOT NULL ,\n" +
                        "  [password] VARCHAR(512) NOT NULL,\n" +
                        "  [name] VARCHAR(128) NOT NULL,\n" +
                        "  [gender] SMALLINT NOT NULL ,\n" +
                        "  [photo] VARCHAR(1024) NULL,\n" +
                        "  [app_version] VARCHAR(32) NOT NULL,\n" +
                        "  [create_datetime] DATETIME2(0) NOT NULL,\n" +
                        "  [action_flag] SMALLINT NOT NULL\n" +
                        " ,\n" +
                        "  PRIMARY KEY ([site_id], [member_id]),\n" +
                        "  CONSTRAINT [fk_member_site_mapping_1]\n" +
                        "    FOREIGN KEY ([member_id])\n" +
                        "    REFERENCES member_info ([member_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION,\n" +
                        "  CONSTRAINT [fk_member_site_mapping_2]\n" +
                        "    FOREIGN KEY ([site_id])\n" +
                        "    REFERENCES site_info ([site_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION)\n" +
                        ";\n" +
                        "\n" +
                        "CREATE INDEX [fk_member_site_mapping_2_idx] ON site_member_info ([site_id] ASC);\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`database_version`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE database_version (\n" +
                        "  [version] SMALLINT NOT NULL,\n" +
                        "  PRIMARY KEY ([version]))\n" +
                        ";\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`site_exercise_info_evaluation_comments`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE site_exercise_info_evaluation_comments (\n" +
                        "  [site_id] VARCHAR(50) NOT NULL,\n" +
                        "  [site_exercise_id] VARCHAR(50) NOT NULL,\n" +
                        "  [max_score] DECIMAL(10,0) NOT NULL,\n" +
                        "  [min_score] DECIMAL(10,0) NOT NULL,\n" +
                        "  [evaluation_comment] VARCHAR(1024) NULL,\n" +
                        "  [evaluation_suggest] VARCHAR(1024) NULL,\n" +
                        "  PRIMARY KEY ([site_id], [site_exercise_id], [max_score]),\n" +
                        "  CONSTRAINT [fk_eval_comment_1]\n" +
                        "    FOREIGN KEY ([site_id] , [site_exercise_id])\n" +
                        "    REFERENCES site_exercise_info ([site_id] , [site_exercise_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION)\n" +
                        ";\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`human_behaviors_level`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE human_behaviors_level (\n" +
                        "  [human_behaviors_level_id] VARCHAR(50) NOT NULL,\n" +
                        "  [human_behaviors_type_id] VARCHAR(50) NOT NULL,\n" +
                        "  [level] SMALLINT NOT NULL,\n" +
                        "  [human_behaviors_level_name] VARCHAR(50) NOT NULL,\n" +
                        "  [human_behaviors_level_description] VARCHAR(1024) NOT NULL,\n" +
                        "  [human_behaviors_level_scores] SMALLINT NOT NULL,\n" +
                        "  PRIMARY KEY ([human_behaviors_level_id]))\n" +
                        ";\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`human_behaviors_type`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE human_behaviors_type (\n" +
                        "  [human_behaviors_type_id] VARCHAR(50) NOT NULL,\n" +
                        "  [human_behaviors_type_name] VARCHAR(1024) NOT NULL,\n" +
                        "  PRIMARY KEY ([human_behaviors_type_id]))\n" +
                        ";\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`human_behaviors_record`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE human_behaviors_record (\n" +
                        "  [team_id] VARCHAR(50) NOT NULL,\n" +
                        "  [member_id] VARCHAR(50) NOT NULL,\n" +
                        "  [human_behaviors_record_id] VARCHAR(50) NOT NULL,\n" +
                        "  [human_behaviors_type_id] VARCHAR(50) NOT NULL,\n" +
                        "  [human_behaviors_level_id] VARCHAR(50) NOT NULL,\n" +
                        "  [human_behaviors_record_datetime] DATETIME2(0) NOT NULL,\n" +
                        "  [tester_member_id] VARCHAR(50) NOT NULL,\n" +
                        "  [active_flag] SMALLINT NOT NULL,\n" +
                        "  [action_flag] SMALLINT NOT NULL,\n" +
                        "  PRIMARY KEY ([team_id], [member_id], [human_behaviors_record_id])\n" +
                        " ,\n" +
                        "  CONSTRAINT [fk_human_behaviors_record_1]\n" +
                        "    FOREIGN KEY ([human_behaviors_type_id])\n" +
                        "    REFERENCES human_behaviors_type ([human_behaviors_type_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION,\n" +
                        "  CONSTRAINT [fk_human_behaviors_record_2]\n" +
                        "    FOREIGN KEY ([human_behaviors_level_id])\n" +
                        "    REFERENCES human_behaviors_level ([human_behaviors_level_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION,\n" +
                        "  CONSTRAINT [fk_human_behaviors_record_3]\n" +
                        "    FOREIGN KEY ([team_id] , [member_id])\n" +
                        "    REFERENCES team_member_info ([team_id] , [member_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION,\n" +
                        "  CONSTRAINT [fk_human_behaviors_record_4]\n" +
                        "    FOREIGN KEY ([team_id] , [tester_member_id])\n" +
                        "    REFERENCES team_member_info ([team_id] , [member_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION)\n" +
                        ";\n" +
                        "\n" +
                        "CREATE INDEX [fk_human_behaviors_record_1_idx] ON human_behaviors_record ([human_behaviors_type_id] ASC);\n" +
                        "CREATE INDEX [fk_human_behaviors_record_2_idx] ON human_behaviors_record ([human_behaviors_level_id] ASC);\n" +
                        "CREATE INDEX [fk_human_behaviors_record_4_idx] ON human_behaviors_record ([team_id] ASC, [tester_member_id] ASC);\n" +
                        "\n" +
                        "\n" +
                        "--------------------------------------\n" +
                        "--`report_record`\n" +
                        "--------------------------------------\n" +
                        "CREATE TABLE report_record (\n" +
                        "  [team_id] VARCHAR(50) NOT NULL,\n" +
                        "  [member_id] VARCHAR(50) NOT NULL,\n" +
                        "  [report_record_id] VARCHAR(50) NOT NULL,\n" +
                        "  [report_order] SMALLINT NOT NULL,\n" +
                        "  [report_datetime] DATETIME2(0) NOT NULL,\n" +
                        "  [record_file_id] VARCHAR(50) NULL,\n" +
                        "  [human_behaviors_record_id] VARCHAR(50) NULL,\n" +
                        "  [tester_member_id] VARCHAR(50) NOT NULL,\n" +
                        "  [active_flag] SMALLINT NOT NULL,\n" +
                        "  [action_flag] SMALLINT NOT NULL,\n" +
                        "  [report_name] VARCHAR(1024) NOT NULL,\n" +
                        "  PRIMARY KEY ([team_id], [member_id], [report_record_id], [report_order])\n" +
                        " ,\n" +
                        "  CONSTRAINT [fk_report_record_1]\n" +
                        "    FOREIGN KEY ([team_id] , [member_id])\n" +
                        "    REFERENCES team_member_info ([team_id] , [member_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION,\n" +
                        "  CONSTRAINT [fk_report_record_2]\n" +
                        "    FOREIGN KEY ([team_id] , [tester_member_id])\n" +
                        "    REFERENCES team_member_info ([team_id] , [member_id])\n" +
                        "    ON DELETE NO ACTION\n" +
                        "    ON UPDATE NO ACTION)\n" +
                        ";\n" +
                        "\n" +
                        "CREATE INDEX [fk_report_record_2_idx] ON report_record ([team_id] ASC, [tester_member_id] ASC);"
        );

        // This stamps the fresh schema with DATABASE_VERSION, so the next start sees the table,
        // reads this row, and skips UpgradeDB. The value is passed as a string, for example "9".
        db.insertInto("database_version", new string[]{DATABASE_VERSION.ToString()});
    }

    /// <summary>
    /// Adds the comparison picker's fixed demo records where they are missing: per demo exercise one
    /// record of the first demo member and one of the second. Their files are fetched like those of
    /// any other record.
    /// </summary>
    public void datasetInsert()
    {
        // The team id is read once, before the loop, so all six rows go in under the same team,
        // the one in the account info returned at the time of the call. Another call after the
        // account has changed uses that account's team.
        var team_id = KinmasPrefs.GetAccountInfo().team_id;
        // Each row holds member_id, record_file_id and record_name, read below as columns 0, 1 and
        // 2. The rows come in pairs that share a record_name, the first of each pair for one
        // member id and the second for the other, so the six rows cover three names.
        string[,] records =
        {
            { "45bd3eaf-bfe5-44c8-bc7b-c829f20185c2", "51098d68-5df6-4f8e-b34e-596e152b7f85", "팔굽혀펴기" },
            { "1fc1b614-a98a-4686-8087-9632c1e57440", "55096890-293f-4c8c-a31e-2a52a9fb5efd", "팔굽혀펴기" },
            { "45bd3eaf-bfe5-44c8-bc7b-c829f20185c2", "077c976e-c2e6-487c-9c4a-767a7025bf7c", "스쿼트" },
            { "1fc1b614-a98a-4686-8087-9632c1e57440", "2cfee7a2-51b1-4f14-9df6-f62b3089dfec", "스쿼트" },
            { "45bd3eaf-bfe5-44c8-bc7b-c829f20185c2", "2fde1e3a-4ce9-4bc6-9c1f-515daf7e568e", "덤벨들기" },
            { "1fc1b614-a98a-4686-8087-9632c1e57440", "781d42f6-8c1d-4da7-aaad-c81dbe64b9a3", "덤벨들기" },
        };
        // GetLength(0) gives the number of rows, six here. Because the array is rectangular, any
        // added row must have exactly three entries, or the initializer does not compile.
        for (var i = 0; i < records.GetLength(0); i++)
        {
            // The existence check passes only the record_file_id from column 1. Team and member
            // are not part of it. Rows it finds are left as they are, so changes made to them
            // earlier are kept, and a repeated call inserts nothing for them.
            if (memberRecordFileDao.GetByName(records[i, 1]) == null)
            {
                // The empty strings for start_datetime and end_datetime satisfy the NOT NULL
                // constraint on those columns without giving a real time. The InitialPose value is
                // cast to short for initial_pose_id. When SQLite enforces foreign keys, this row's
                // team and member must match a team_member_info row.
                memberRecordFileDao.Insert(new member_record_file
                {
                    team_id = team_id,
                    member_id = records[i, 0],
                    record_file_id = records[i, 1],
                    record_name = records[i, 2],
                    initial_pose_id = (short)InitialPose.N_Pose,
                    start_datetime = "",
                    end_datetime = "",
                    active_flag = FlagConf.ACTIVE_FLAG_USE,
                    action_flag = (short)Database.ActionFlag.NONE,
                });
            }
        }
    }

    /// <summary>
    /// Being static, this object is created once for the type and exists apart from _instance and
    /// the connection.
    /// </summary>
    private static object locker = new object();
}
