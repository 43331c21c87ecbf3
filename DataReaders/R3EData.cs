/*
 * Describes a shared-memory block as one struct with Pack = 1, so no padding is inserted and each
 * field's offset is the running sum of the sizes before it. Scalar fields, fixed arrays of ints
 * and floats, and opaque byte blocks sit back to back; the byte blocks such as player and
 * vehicle_info keep their bytes without interpreting them. Every field is 4 bytes wide or a
 * multiple of 4, so offsets stay 4-byte aligned even without padding. Reading the mapped block
 * through this struct works only while field order and every array length match the writer.
 */
using System.Runtime.InteropServices;

namespace DataReaders
{
  /// <summary>
  /// With Pack = 1 any change to a field's size moves all later fields; for example the nine
  /// leading ints take 36 bytes, so player starts at byte 36 and track_name at 36 + 540 = 576.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public unsafe struct R3EData
  {
    public int version_major;
    public int version_minor;
    public int all_drivers_offset;
    public int driver_data_size;
    public int game_paused;
    public int game_in_menus;
    public int game_in_replay;
    public int game_using_vr;
    public int game_unused1;

    /// <summary>
    /// Kept as 540 raw bytes rather than as fields, so whatever it contains is only reachable by
    /// casting a pointer into this buffer.
    /// </summary>
    public fixed byte player[540];

    public fixed byte track_name[64];
    public fixed byte layout_name[64];
    public int track_id;
    public int layout_id;
    public float layout_length;
    public fixed float sector_start_factors[3];
    public fixed int race_session_laps[3];
    public fixed int race_session_minutes[3];
    public int event_index;
    public int session_type;
    public int session_iteration;
    public int session_length_format;
    public float session_pit_speed_limit;
    public int session_phase;
    public int start_lights;
    public int tire_wear_active;
    public int fuel_use_active;
    public int number_of_laps;
    public float session_time_duration;
    public float session_time_remaining;
    public int max_incident_points;
    public float event_unused2;

    public int pit_window_status;
    public int pit_window_start;
    public int pit_window_end;
    public int in_pitlane;
    public int pit_menu_selection;
    /// <summary>
    /// Eleven ints; this length fixes the offset of pit_state and of everything after it.
    /// </summary>
    public fixed int pit_menu_state[11];
    public int pit_state;
    public float pit_total_duration;
    public float pit_elapsed_time;
    public int pit_action;
    public int num_pitstops;
    public float pit_min_duration_total;
    public float pit_min_duration_left;

    public int flag_yellow;
    public int flag_yellow_caused_it;
    public int flag_yellow_overtake;
    public int flag_yellow_positions_gained;
    public fixed int flag_sector_yellow[3];
    public float flag_closest_yellow_distance_into_track;
    public int flag_blue;
    public int flag_black;
    public int flag_green;
    public int flag_checkered;
    public int flag_white;
    public int flag_black_and_white;

    public int position;
    public int position_class;
    public int finish_status;
    public int cut_track_warnings;
    public fixed int penalties[5];
    public int num_penalties;
    public int completed_laps;
    public int current_lap_valid;
    public int track_sector;
    public float lap_distance;
    public float lap_distance_fraction;
    public float lap_time_best_leader;
    public float lap_time_best_leader_class;
    public fixed float session_best_lap_sector_times[3];
    public float lap_time_best_self;
    public fixed float sector_time_best_self[3];
    public float lap_time_previous_self;
    public fixed float sector_time_previous_self[3];
    public float lap_time_current_self;
    public fixed float sector_time_current_self[3];
    public float lap_time_delta_leader;
    public float lap_time_delta_leader_class;
    public float time_delta_front;
    public float time_delta_behind;
    public float time_delta_best_self;
    public fixed float best_individual_sector_time_self[3];
    public fixed float best_individual_sector_time_leader[3];
    public fixed float best_individual_sector_time_leader_class[3];
    public int incident_points;
    public float score_unused1;
    public float score_unused2;

    /// <summary>
    /// Another raw block of 112 bytes, followed by 64 bytes for the player name, before the vehicle
    /// fields resume.
    /// </summary>
    public fixed byte vehicle_info[112];
    public fixed byte player_name[64];

    public int control_type;
    public float car_speed;
    public float engine_rps;
    public float max_engine_rps;
    public float upshift_rps;
    public int gear;
    public int num_gears;
    public fixed float car_cg_location[3];
    public fixed float car_orientation[3];
    public fixed float local_acceleration[3];
    public float total_mass;
    public float fuel_left;
    public float fuel_capacity;
    public float fuel_per_lap;
    public float engine_water_temp;
    public float engine_oil_temp;
    public float fuel_pressure;
    public float engine_oil_pressure;
    public float turbo_pressure;
    public float throttle;
    public float throttle_raw;
    public float brake;
    public float brake_raw;
    public float clutch;
    public float clutch_raw;
    public float steer_input_raw;
    public int steer_lock_degrees;
    public int steer_wheel_range_degrees;
    public fixed int aid_settings[5];
    public int drs_equipped;
    public int drs_available;
    public int drs_num_activations_left;
    public int drs_engaged;
    public int pit_limiter;
    public int push_to_pass_available;
    public int push_to_pass_engaged;
    public int push_to_pass_amount_left;
    public float push_to_pass_engaged_time_left;
    public float push_to_pass_wait_time_left;
    public float brake_bias;
    public int drs_num_activations_total;
    public int ptp_num_activations_total;
    public float vehicle_unused1;
    public float vehicle_unused2;
    public fixed float vehicle_unused3[3];

    public int tire_type;
    public fixed float tire_rps[4];
    public fixed float tire_speed[4];
    public fixed float tire_grip[4];
    public fixed float tire_wear[4];
    public fixed int tire_flatspot[4];
    public fixed float tire_pressure[4];
    public fixed float tire_dirt[4];
    /// <summary>
    /// 24 floats declared as 4 × 6 in one flat buffer; read as four groups of six, entry (i, j)
    /// sits at index i * 6 + j.
    /// </summary>
    public fixed float tire_temp[4 * 6];
    public int tire_type_front;
    public int tire_type_rear;
    public int tire_subtype_front;
    public int tire_subtype_rear;
    /// <summary>
    /// 16 floats declared as 4 × 4; as the last field, it is where sizeof(R3EData) ends.
    /// </summary>
    public fixed float brake_temp[4 * 4];
  }
}
