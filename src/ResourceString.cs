
/// <summary>
/// Holds the texts shown in the user interface, one public string field per text key, declared
/// several to a line. The class has no logic and sets no field, so each stays null until assigned.
/// Code such as LoginUI reads them through r_string by field name, so a renamed field must be
/// renamed wherever it is read.
/// </summary>
public class ResourceString
{
    /// <summary>
    /// Placeholders and button label set by LoginUI.InitText, and the four 403 and 404 texts picked
    /// in LoginUI.ShowError.
    /// </summary>
    public string group_name, email, password, login, error_login_403_group, error_login_403_account, error_login_404_group, error_login_404_account;
    public string live_demo, evaluation, comparison_angle, exercise, connect, disconnect, start_motion_capture, stop_motion_capture, record, start_record, stop_record;
    /// <summary>
    /// cancel, ok, error and message title LoginUI's dialogs; error_no_network and
    /// error_server_error are its offline and fallback error texts.
    /// </summary>
    public string file_name, enter_file_name, recording, logout, loading, syncing, uploading, generating, cancel, ok, error, message,warnning, error_account_expired, error_no_network, error_unknow, error_server_error;

    /// <summary>
    /// complete is the message of the password-reset confirmation in LoginUI.
    /// </summary>
    public string select_connection_mode, usb, wifi, wifi_connection, device_connection, connecting, connect_successful, calibration_fail, error_no_device, error_device_sensor_check_fail, error_device_version_old, error_device_broken,error_device_crash, repair, upgrade,msg_device_update, device_update, device_repair, preparing, device_updating, device_repairing, complete, error_download_update_file_fail, error_device_update_fw_fail, fast_mode, change_fast_mode_fail;
    public string select_initial_pose, n_pose, sit, lie_down, next;
    public string calibration_description_1, calibration_1_title, position_chest, position_left_arm, position_left_forearm, position_right_arm, position_right_forearm, position_hip, position_left_thigh, position_left_calf, position_right_thigh, position_right_calf, calibration_description_2, calibrating, calibration_finish, error_calibration_3_fail, select_evaluation;

    public string search, select_user, previous, practice_exercise, stop_practice_exercise, record_exercise, stop_record_exercise, tips, re_record, watch_recorded_exercise, stop_watch_recorded_exercise, next_exercise, preview_report, generate_report, next_user, finish, name, date, generate_report_success, file_path;

    public string select_record, record_1, record_2, comparison, start, end, msg_select_max_angle, screenshot,screenshot_success;

    /// <summary>
    /// downloading titles the update download bar in LoginUI.
    /// </summary>
    public string warnning_replace_exercise,edit_exercise_now,start_record_exercise, exercise_name, enter_exercise_name, exercise_editor, select_exercise, edit, save, save_new, new_exercise_name, downloading, open;

    public string msg_no_tips;

    public string error_command_fail, error_flash_write_fail,error_device_no_default_value, error_i2c, error_sensor_disconnect,error_supprot_usb_only, factory_reset, reinitialize, msg_device_disconnected;

    public string error_exercise_name_empty;

    public string error_record_name_empty;

    public string practice_standard, practice_history, practice_set_timer, practice_round, practice_time, practice_rest_time, msg_practice_finish, error_practice_time, practice_start, practice_stop, practice_finish;

    public string report;
    public string select_report_type, report_type_general, report_type_radar;
    public string select_report_record, create_report_record;
    public string error_select_report_record;
    public string choose_report_content_data_type, evaluation_record, human_behaviors_record;
    public string select_human_behaviors_type, select_human_behaviors_level;
    public string error_report_content_not_enough;
    public string report_creating;
    public string countinue_evaluation;

    public string select_sensor_enable;

    /// <summary>
    /// The outdated-version dialog text, its release-note link label and the failed-download alert
    /// in LoginUI.
    /// </summary>
    public string msg_new_version, release_note, error_download_fail;

    public string error_report_creating_fail;

    public string sync, msg_wait_connection,error_no_connection,retry, manual_connect;

    public string export, exporting, msg_export;
    public string enter_report_record_name_title,enter_report_record_name_placeholder;
}
