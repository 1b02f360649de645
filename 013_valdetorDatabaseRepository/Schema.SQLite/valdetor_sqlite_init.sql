-- valdetor SQLite schema (Desktop mode): the tables of the EF model ValdetorContext, generated with
-- context.Database.GenerateCreateScript() on the SQLite provider. The web site runs it on a new
-- database (Schema.SQLite/valdetor_sqlite_init.sql beside the program), then SqliteDatabaseSeeder.

CREATE TABLE "AspNetRoles" (
    "Id" TEXT NOT NULL CONSTRAINT "PK_AspNetRoles" PRIMARY KEY,
    "Name" TEXT NOT NULL,
    "NormalizedName" TEXT NOT NULL,
    "ConcurrencyStamp" TEXT NOT NULL
);


CREATE TABLE "tbl_action_execution_log" (
    "action_execution_log_id" INTEGER NOT NULL CONSTRAINT "PK_tbl_action_execution_log" PRIMARY KEY AUTOINCREMENT,
    "action_execution_id" TEXT NOT NULL,
    "action_id" TEXT NOT NULL,
    "action_step_id" TEXT NULL,
    "action_step_number" INTEGER NULL,
    "action_step_type" TEXT NULL,
    "action_step_settings" TEXT NULL,
    "log_type" TEXT NULL,
    "result" TEXT NULL,
    "notes" TEXT NULL,
    "duration_in_ms" INTEGER NULL,
    "date_created" TEXT NOT NULL
);


CREATE TABLE "tbl_action_execution_queue" (
    "action_execution_id" TEXT NOT NULL CONSTRAINT "PK_tbl_action_execution_queue" PRIMARY KEY,
    "action_id" TEXT NOT NULL,
    "status" TEXT NULL,
    "machine_name" TEXT NULL,
    "notes" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_started" TEXT NULL,
    "date_ended" TEXT NULL
);


CREATE TABLE "tbl_actionlog" (
    "actionlog_id" INTEGER NOT NULL CONSTRAINT "PK_tbl_actionlog" PRIMARY KEY AUTOINCREMENT,
    "session_id" TEXT NULL,
    "activity_name" TEXT NULL,
    "start_date" TEXT NOT NULL,
    "start_time" TEXT NOT NULL,
    "duration_milliseconds" REAL NULL,
    "is_high_resolution" INTEGER NOT NULL,
    "user_email" TEXT NULL,
    "entity_type" TEXT NULL,
    "entity_id" TEXT NULL,
    "entity_name" TEXT NULL,
    "parent_entity_id" TEXT NULL,
    "parent_entity_name" TEXT NULL,
    "project_id" TEXT NULL,
    "project_name" TEXT NULL,
    "tenant_id" TEXT NULL,
    "tenant_name" TEXT NULL,
    "custom_values" TEXT NULL,
    "application_layer" TEXT NULL,
    "source" TEXT NULL,
    "machine_name" TEXT NULL,
    "outcome" TEXT NULL,
    "activity_details" TEXT NULL,
    "error_message" TEXT NULL,
    "process_id" INTEGER NULL,
    "process_name" TEXT NULL,
    "private_memory_size64" INTEGER NULL,
    "instance_id" TEXT NULL,
    "execution_id" TEXT NULL,
    "case_count" INTEGER NULL,
    "event_count" INTEGER NULL,
    "engine_version" TEXT NULL,
    "web_version" TEXT NULL
);


CREATE TABLE "tbl_agent_artifact" (
    "artifact_id" TEXT NOT NULL CONSTRAINT "PK_tbl_agent_artifact" PRIMARY KEY,
    "feature_kind" TEXT NULL,
    "feature_id" TEXT NOT NULL,
    "relative_path" TEXT NULL,
    "artifact_kind" TEXT NULL,
    "mime_type" TEXT NULL,
    "content_bytes" BLOB NULL,
    "sha256" TEXT NULL,
    "size_bytes" INTEGER NOT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NOT NULL,
    "storage_kind" TEXT NULL,
    "central_session_id" TEXT NULL,
    "promotion_status" TEXT NULL,
    "promotion_error" TEXT NULL,
    "relative_path_hash" BLOB NULL
);


CREATE TABLE "tbl_ai_dashboard" (
    "ai_dashboard_id" TEXT NOT NULL CONSTRAINT "PK_tbl_ai_dashboard" PRIMARY KEY,
    "ai_report_id" TEXT NOT NULL,
    "name" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL
);


CREATE TABLE "tbl_alarm" (
    "alarm_id" INTEGER NOT NULL CONSTRAINT "PK_tbl_alarm" PRIMARY KEY AUTOINCREMENT,
    "dataset_id" TEXT NOT NULL,
    "case_id" TEXT NULL,
    "unique_name" TEXT NULL,
    "alarm_level" INTEGER NOT NULL,
    "status" INTEGER NOT NULL,
    "date_created" TEXT NOT NULL
);


CREATE TABLE "tbl_alarm_action" (
    "alarm_action_id" INTEGER NOT NULL CONSTRAINT "PK_tbl_alarm_action" PRIMARY KEY AUTOINCREMENT,
    "alarm_id" INTEGER NOT NULL,
    "action_type" TEXT NULL,
    "alarm_level_before" INTEGER NOT NULL,
    "alarm_level_after" INTEGER NOT NULL,
    "status_before" INTEGER NOT NULL,
    "status_after" INTEGER NOT NULL,
    "target_person" TEXT NULL,
    "notification_method" TEXT NULL,
    "notes" TEXT NULL,
    "created_date" TEXT NOT NULL,
    "created_by" TEXT NULL
);


CREATE TABLE "tbl_alert_actionlog" (
    "alert_actionlog_id" INTEGER NOT NULL CONSTRAINT "PK_tbl_alert_actionlog" PRIMARY KEY AUTOINCREMENT,
    "alert_job_id" TEXT NULL,
    "alert_job_execution_id" TEXT NULL,
    "action" TEXT NULL,
    "duration_milliseconds" INTEGER NULL,
    "tenant_name" TEXT NULL,
    "job_name" TEXT NULL,
    "time_logged" TEXT NOT NULL,
    "local_time" TEXT NULL,
    "error" INTEGER NOT NULL,
    "error_message" TEXT NULL,
    "notes" TEXT NULL,
    "valdetor_only" INTEGER NOT NULL,
    "next_runtime" TEXT NULL,
    "alert_job_disabled" INTEGER NOT NULL,
    "timezone_name" TEXT NULL
);


CREATE TABLE "tbl_alert_job" (
    "alert_job_id" TEXT NOT NULL CONSTRAINT "PK_tbl_alert_job" PRIMARY KEY,
    "date_created" TEXT NOT NULL,
    "tenant_id" TEXT NOT NULL,
    "job_name" TEXT NULL,
    "time_of_day" TEXT NOT NULL,
    "start_date" TEXT NOT NULL,
    "frequency" TEXT NULL,
    "next_run_time" TEXT NOT NULL,
    "last_job_execution_id" TEXT NULL,
    "valdetor_only" INTEGER NOT NULL,
    "disable_alert_job" INTEGER NOT NULL,
    "group_id" TEXT NULL,
    "send_as_one_email" INTEGER NOT NULL,
    "email_subject" TEXT NULL
);


CREATE TABLE "tbl_alert_sent_log" (
    "alert_sent_id" INTEGER NOT NULL CONSTRAINT "PK_tbl_alert_sent_log" PRIMARY KEY AUTOINCREMENT,
    "alert_job_id" TEXT NOT NULL,
    "alert_job_execution_id" TEXT NOT NULL,
    "time_sent" TEXT NOT NULL,
    "local_time_sent" TEXT NOT NULL,
    "email_to" TEXT NULL,
    "email_subject" TEXT NULL,
    "email_body_html" TEXT NULL,
    "email_body_plain" TEXT NULL
);


CREATE TABLE "tbl_api_key" (
    "api_key_id" TEXT NOT NULL CONSTRAINT "PK_tbl_api_key" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "name" TEXT NULL,
    "key" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "created_by" TEXT NULL,
    "last_used" TEXT NULL
);


CREATE TABLE "tbl_background_runner_health" (
    "runner_name" TEXT NOT NULL,
    "machine_name" TEXT NOT NULL,
    "last_success_utc" TEXT NULL,
    "last_failure_utc" TEXT NULL,
    "last_error" TEXT NULL,
    "consecutive_failures" INTEGER NOT NULL,
    "date_modified" TEXT NOT NULL,
    CONSTRAINT "PK_tbl_background_runner_health" PRIMARY KEY ("runner_name", "machine_name")
);


CREATE TABLE "tbl_blocktype" (
    "blocktype_id" INTEGER NOT NULL CONSTRAINT "PK_tbl_blocktype" PRIMARY KEY,
    "blocktype_name" TEXT NULL,
    "blocktype_description" TEXT NULL
);


CREATE TABLE "tbl_bot_tenant_config" (
    "bot_tenant_config_id" TEXT NOT NULL CONSTRAINT "PK_tbl_bot_tenant_config" PRIMARY KEY,
    "teams_tenant_id" TEXT NULL,
    "valdetor_api_key" TEXT NULL,
    "valdetor_tenant_id" TEXT NOT NULL,
    "tenant_name" TEXT NULL,
    "configured_by" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL
);


CREATE TABLE "tbl_bpm_feedback" (
    "bpm_feedback_id" TEXT NOT NULL CONSTRAINT "PK_tbl_bpm_feedback" PRIMARY KEY,
    "tenant_id" TEXT NULL,
    "user_id" TEXT NULL,
    "page_url" TEXT NULL,
    "body" TEXT NULL,
    "date_created" TEXT NOT NULL
);


CREATE TABLE "tbl_central_agent_session" (
    "session_id" TEXT NOT NULL CONSTRAINT "PK_tbl_central_agent_session" PRIMARY KEY,
    "feature_kind" TEXT NULL,
    "feature_id" TEXT NOT NULL,
    "license_key" TEXT NULL,
    "tenant_id" TEXT NOT NULL,
    "tenant_name" TEXT NULL,
    "project_id" TEXT NOT NULL,
    "project_name" TEXT NULL,
    "investigation_name" TEXT NULL,
    "created_by_user_id" TEXT NULL,
    "created_by_user_email" TEXT NULL,
    "source_kind" TEXT NULL,
    "source_identifier" TEXT NULL,
    "agent_variant" TEXT NULL,
    "agent_model" TEXT NULL,
    "task_arn" TEXT NULL,
    "state" TEXT NULL,
    "notification_sent_at" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_started" TEXT NULL,
    "date_stopped" TEXT NULL,
    "date_modified" TEXT NOT NULL,
    "license_email" TEXT NULL,
    "session_key" TEXT NULL,
    "notification_pending" INTEGER NOT NULL
);


CREATE TABLE "tbl_central_cost_event" (
    "event_id" TEXT NOT NULL CONSTRAINT "PK_tbl_central_cost_event" PRIMARY KEY,
    "kind" TEXT NULL,
    "caller_kind" TEXT NULL,
    "license_key" TEXT NULL,
    "tenant_id" TEXT NULL,
    "project_id" TEXT NULL,
    "session_id" TEXT NULL,
    "feature_id" TEXT NULL,
    "model_id" TEXT NULL,
    "input_tokens" INTEGER NULL,
    "output_tokens" INTEGER NULL,
    "vcpu" TEXT NULL,
    "mem_gb" TEXT NULL,
    "duration_sec" INTEGER NULL,
    "rate_table_version" INTEGER NULL,
    "ts" TEXT NOT NULL,
    "direct_cost_usd" TEXT NULL,
    "cache_read_tokens" INTEGER NULL,
    "cache_write_tokens" INTEGER NULL,
    "tenant_name" TEXT NULL,
    "project_name" TEXT NULL,
    "license_email" TEXT NULL,
    "user_id" TEXT NULL,
    "source_observed_at" TEXT NULL,
    "run_started_at" TEXT NULL,
    "usage_metered" INTEGER NOT NULL,
    "on_tenants_own_provider" INTEGER NOT NULL,
    "backfill_reference" TEXT NULL,
    "module" TEXT NULL,
    "feature_kind" TEXT NULL,
    "run_reference" TEXT NULL,
    "drawing_id" TEXT NULL,
    "job_id" TEXT NULL,
    "valdetor_model" TEXT NULL,
    "provider" TEXT NULL,
    "dialect" TEXT NULL,
    "reasoning_tokens" INTEGER NULL,
    "outcome" TEXT NULL,
    "duration_ms" INTEGER NULL,
    "usage_estimated" INTEGER NOT NULL,
    "attempt_finished_at" TEXT NULL,
    "tool" TEXT NULL,
    "source" TEXT NULL,
    "valdetor_client_version" TEXT NULL,
    "estimate_code" TEXT NULL,
    "budget_kind" TEXT NULL,
    "estimated_cost_usd" TEXT NULL
);


CREATE TABLE "tbl_central_cost_rate" (
    "rate_id" INTEGER NOT NULL CONSTRAINT "PK_tbl_central_cost_rate" PRIMARY KEY AUTOINCREMENT,
    "effective_from" TEXT NOT NULL,
    "effective_to" TEXT NULL,
    "kind" TEXT NULL,
    "model_id" TEXT NULL,
    "vcpu" TEXT NULL,
    "mem_gb" TEXT NULL,
    "input_token_price_per1m" TEXT NULL,
    "output_token_price_per1m" TEXT NULL,
    "cache_read_token_price_per1m" TEXT NULL,
    "cache_write_token_price_per1m" TEXT NULL,
    "compute_price_per_vcpu_hour" TEXT NULL,
    "compute_price_per_gb_hour" TEXT NULL,
    "currency" TEXT NULL
);


CREATE TABLE "tbl_chat_known_prompt" (
    "id" INTEGER NOT NULL CONSTRAINT "PK_tbl_chat_known_prompt" PRIMARY KEY AUTOINCREMENT,
    "prompt" TEXT NULL,
    "completion" TEXT NULL,
    "operator_name" TEXT NULL,
    "block_type" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL
);


CREATE TABLE "tbl_chat_notebook_history" (
    "chat_session_id" INTEGER NOT NULL CONSTRAINT "PK_tbl_chat_notebook_history" PRIMARY KEY AUTOINCREMENT,
    "tenant_id" TEXT NOT NULL,
    "dataset_id" TEXT NOT NULL,
    "chat_title" TEXT NULL,
    "valdetor_block_language" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "is_deleted" INTEGER NOT NULL
);


CREATE TABLE "tbl_chatbot_result" (
    "id" INTEGER NOT NULL CONSTRAINT "PK_tbl_chatbot_result" PRIMARY KEY AUTOINCREMENT,
    "prompt" TEXT NULL,
    "prompt_sent" TEXT NOT NULL,
    "prompt_user_id" TEXT NULL,
    "tenant_id" TEXT NULL,
    "completion" TEXT NULL,
    "completion_received" TEXT NULL,
    "completion_id" TEXT NULL,
    "completion_result" TEXT NULL,
    "model_name" TEXT NULL,
    "entity_json" TEXT NULL,
    "entity_result" TEXT NULL,
    "validation_result" TEXT NULL,
    "validation_json" TEXT NULL,
    "validation_changelog" TEXT NULL,
    "user_like" INTEGER NULL,
    "user_feedback" TEXT NULL,
    "entity_id" TEXT NULL,
    "license_id" TEXT NULL,
    "license_user_email" TEXT NULL,
    "license_type" TEXT NULL,
    "dataset_schema" TEXT NULL,
    "parent_entity_id" TEXT NULL,
    "parent_entity_name" TEXT NULL,
    "request_type" TEXT NULL,
    "error_message" TEXT NULL,
    "reviewed_by" TEXT NULL,
    "reviewed_time" TEXT NULL,
    "outcome" TEXT NULL
);


CREATE TABLE "tbl_dataset_alarm" (
    "dataset_alarm_id" TEXT NOT NULL CONSTRAINT "PK_tbl_dataset_alarm" PRIMARY KEY,
    "dataset_id" TEXT NOT NULL,
    "case_id" TEXT NULL,
    "unique_name" TEXT NULL,
    "alarm_level" INTEGER NOT NULL,
    "status" INTEGER NOT NULL,
    "assigned_to" TEXT NULL,
    "assigned_at" TEXT NULL,
    "notified_by" TEXT NULL,
    "notified_at" TEXT NULL,
    "notification_method" TEXT NULL,
    "notification_message" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_cleared" TEXT NULL,
    "replaced" INTEGER NOT NULL
);


CREATE TABLE "tbl_dataset_variant_info" (
    "dataset_id" TEXT NOT NULL,
    "variant_full_string" TEXT NOT NULL,
    "variant_name" TEXT NULL,
    "varient_description" TEXT NULL,
    "variant_groupname" TEXT NULL,
    "severity" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "conformance_issue_severity" INTEGER NULL,
    "conformance_source" INTEGER NULL,
    "conformance_notes" TEXT NULL,
    "conformance_issue" INTEGER NULL,
    CONSTRAINT "PK_tbl_dataset_variant_info" PRIMARY KEY ("dataset_id", "variant_full_string")
);


CREATE TABLE "tbl_enrichment_block" (
    "enrichment_block_id" TEXT NOT NULL CONSTRAINT "PK_tbl_enrichment_block" PRIMARY KEY,
    "enrichment_notebook_id" TEXT NOT NULL,
    "block_order" TEXT NOT NULL,
    "operator_name" TEXT NULL,
    "title" TEXT NULL,
    "description" TEXT NULL,
    "operator_type" INTEGER NOT NULL,
    "group_name" TEXT NULL,
    "operator_settings" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "created_by" TEXT NULL,
    "date_modified" TEXT NULL,
    "modified_by" TEXT NULL,
    "version" INTEGER NULL,
    "copied_from_id" TEXT NULL,
    "enrichment_model_id" TEXT NULL,
    "is_disabled" INTEGER NOT NULL,
    "last_execution_status" TEXT NULL,
    "last_error_message" TEXT NULL,
    "last_executed" TEXT NULL,
    "ml_training_state" TEXT NULL
);


CREATE TABLE "tbl_enrichment_model" (
    "enrichment_model_id" TEXT NOT NULL CONSTRAINT "PK_tbl_enrichment_model" PRIMARY KEY,
    "enrichment_block_id" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    "ml_type" INTEGER NOT NULL,
    "version" TEXT NULL,
    "created_by" TEXT NULL
);


CREATE TABLE "tbl_entity_group" (
    "entity_id" TEXT NOT NULL,
    "group_id" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    "entity_type" INTEGER NOT NULL,
    CONSTRAINT "PK_tbl_entity_group" PRIMARY KEY ("entity_id", "group_id")
);


CREATE TABLE "tbl_entity_link" (
    "source_object_id" TEXT NOT NULL,
    "target_object_id" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    "source_entity_type" TEXT NULL,
    "target_entity_type" TEXT NULL,
    "link_options" TEXT NULL,
    CONSTRAINT "PK_tbl_entity_link" PRIMARY KEY ("source_object_id", "target_object_id")
);


CREATE TABLE "tbl_entity_type" (
    "entity_type_id" INTEGER NOT NULL CONSTRAINT "PK_tbl_entity_type" PRIMARY KEY,
    "entity_type_name" TEXT NULL,
    "display_name" TEXT NULL,
    "description" TEXT NULL,
    "date_created" TEXT NOT NULL
);


CREATE TABLE "tbl_etl_datasource" (
    "etl_datasource_id" TEXT NOT NULL CONSTRAINT "PK_tbl_etl_datasource" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "datasource_name" TEXT NULL,
    "datasource_type" TEXT NULL,
    "connection_string" TEXT NULL,
    "description" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "created_by" TEXT NULL,
    "date_modified" TEXT NULL
);


CREATE TABLE "tbl_gateway_datasource" (
    "datasource_id" TEXT NOT NULL CONSTRAINT "PK_tbl_gateway_datasource" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "machine_name" TEXT NULL,
    "datasource_name" TEXT NULL,
    "datasource_type" TEXT NULL,
    "description" TEXT NULL,
    "runhours_json" TEXT NULL,
    "local_timezone_id" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "created_by" TEXT NULL,
    "date_modified" TEXT NULL,
    "datasource_settings" TEXT NULL,
    "datasource_timezone_id" TEXT NULL,
    "concurrent_jobs" INTEGER NULL
);


CREATE TABLE "tbl_gateway_job_package" (
    "job_package_id" TEXT NOT NULL CONSTRAINT "PK_tbl_gateway_job_package" PRIMARY KEY,
    "package_version" INTEGER NOT NULL,
    "package_zip" BLOB NULL,
    "date_created" TEXT NOT NULL,
    "created_by" TEXT NULL,
    "description" TEXT NULL,
    "solution_type" TEXT NULL
);


CREATE TABLE "tbl_gateway_job_update_dataset_log" (
    "log_id" INTEGER NOT NULL CONSTRAINT "PK_tbl_gateway_job_update_dataset_log" PRIMARY KEY AUTOINCREMENT,
    "date_created" TEXT NOT NULL,
    "job_id" TEXT NOT NULL,
    "dataset_id" TEXT NOT NULL,
    "execution_id" TEXT NOT NULL,
    "environment" TEXT NULL,
    "result" TEXT NULL,
    "message" TEXT NULL,
    "duration_ms" INTEGER NULL
);


CREATE TABLE "tbl_global_copilot_run" (
    "id" INTEGER NOT NULL CONSTRAINT "PK_tbl_global_copilot_run" PRIMARY KEY AUTOINCREMENT,
    "run_id" TEXT NULL,
    "copilot_id" TEXT NULL,
    "prompt" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "response" TEXT NULL,
    "tenant_name" TEXT NULL,
    "user_name" TEXT NULL,
    "user_email" TEXT NULL,
    "license_email" TEXT NULL,
    "server_endpoint" TEXT NULL,
    "product_name" TEXT NULL,
    "product_version" TEXT NULL,
    "thread_id" TEXT NULL
);


CREATE TABLE "tbl_global_copilot_thread" (
    "id" INTEGER NOT NULL CONSTRAINT "PK_tbl_global_copilot_thread" PRIMARY KEY AUTOINCREMENT,
    "thread_id" TEXT NULL,
    "copilot_id" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "thread_text" TEXT NULL,
    "tenant_name" TEXT NULL,
    "user_name" TEXT NULL,
    "user_email" TEXT NULL,
    "license_email" TEXT NULL,
    "server_endpoint" TEXT NULL,
    "product_name" TEXT NULL,
    "product_version" TEXT NULL
);


CREATE TABLE "tbl_global_log" (
    "id" INTEGER NOT NULL CONSTRAINT "PK_tbl_global_log" PRIMARY KEY AUTOINCREMENT,
    "action" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "short_text" TEXT NULL,
    "large_text" TEXT NULL,
    "tenant_name" TEXT NULL,
    "user_name" TEXT NULL,
    "user_email" TEXT NULL,
    "license_email" TEXT NULL,
    "server_endpoint" TEXT NULL,
    "product_name" TEXT NULL,
    "product_version" TEXT NULL,
    "session_id" TEXT NULL,
    "is_error_visible" INTEGER NULL
);


CREATE TABLE "tbl_group" (
    "group_id" TEXT NOT NULL CONSTRAINT "PK_tbl_group" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "name" TEXT NULL,
    "description" TEXT NULL,
    "default_group" INTEGER NOT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "valdetor_only" INTEGER NOT NULL
);


CREATE TABLE "tbl_info_log" (
    "id" INTEGER NOT NULL CONSTRAINT "PK_tbl_info_log" PRIMARY KEY AUTOINCREMENT,
    "message" TEXT NULL,
    "date_created" TEXT NOT NULL
);


CREATE TABLE "tbl_investigation_folder" (
    "investigation_folder_id" TEXT NOT NULL CONSTRAINT "PK_tbl_investigation_folder" PRIMARY KEY,
    "project_id" TEXT NOT NULL,
    "folder_name" TEXT NULL,
    "folder_description" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "folder_order" TEXT NOT NULL
);


CREATE TABLE "tbl_license_lookup" (
    "license_id" TEXT NOT NULL CONSTRAINT "PK_tbl_license_lookup" PRIMARY KEY,
    "license_key" TEXT NULL,
    "customer_email" TEXT NULL,
    "license_expiry" TEXT NULL,
    "license_last_check" TEXT NULL,
    "is_trial" INTEGER NULL,
    "product_id" INTEGER NULL,
    "product_name" TEXT NULL
);


CREATE TABLE "tbl_mdd_project" (
    "mdd_project_id" TEXT NOT NULL CONSTRAINT "PK_tbl_mdd_project" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "project_name" TEXT NULL,
    "project_description" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "transformer_filename" TEXT NULL,
    "use_local_storage" INTEGER NOT NULL,
    "database_name" TEXT NULL,
    "date_last_accessed" TEXT NULL
);


CREATE TABLE "tbl_notebook_template" (
    "notebook_template_id" TEXT NOT NULL CONSTRAINT "PK_tbl_notebook_template" PRIMARY KEY,
    "name" TEXT NULL,
    "description" TEXT NULL,
    "mcl_text" TEXT NULL,
    "is_global" INTEGER NOT NULL,
    "tenant_id" TEXT NULL,
    "thumbnail_image" BLOB NULL,
    "thumbnail_last_modified" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "created_by_name" TEXT NULL,
    "modified_by" TEXT NULL,
    "modified_by_name" TEXT NULL,
    "category" TEXT NULL,
    "process_name" TEXT NULL,
    "originating_notebook_id" TEXT NULL,
    "auto_added_default_sort_order" INTEGER NOT NULL
);


CREATE TABLE "tbl_notification_tracking" (
    "notification_id" TEXT NOT NULL,
    "user_id" TEXT NOT NULL,
    "is_read" INTEGER NOT NULL,
    "link_clicked" INTEGER NOT NULL,
    "email_sent" INTEGER NOT NULL,
    "email_link_clicked" INTEGER NOT NULL,
    CONSTRAINT "PK_tbl_notification_tracking" PRIMARY KEY ("notification_id", "user_id")
);


CREATE TABLE "tbl_package" (
    "package_id" TEXT NOT NULL CONSTRAINT "PK_tbl_package" PRIMARY KEY,
    "name" TEXT NULL,
    "description" TEXT NULL,
    "process_name" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL
);


CREATE TABLE "tbl_pi_project" (
    "pi_project_id" TEXT NOT NULL CONSTRAINT "PK__tbl_pi_p__498DFFC00273553A" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "name" TEXT NULL,
    "studio_project_id" TEXT NOT NULL,
    "source_dataset_id" TEXT NOT NULL,
    "studio_project_name" TEXT NULL,
    "source_dataset_name" TEXT NULL,
    "case_notion" TEXT NULL,
    "case_notion_options" TEXT NULL,
    "size" TEXT NULL,
    "state" TEXT NULL,
    "directory_name" TEXT NULL,
    "hostname" TEXT NULL,
    "task_definition" TEXT NULL,
    "task_arn" TEXT NULL,
    "event_count" INTEGER NULL,
    "case_count" INTEGER NULL,
    "running_image" TEXT NULL,
    "running_build_commit" TEXT NULL,
    "running_build_digest" TEXT NULL,
    "last_error" TEXT NULL,
    "created_by" TEXT NULL,
    "date_created" TEXT NOT NULL DEFAULT (CURRENT_TIMESTAMP),
    "date_state_changed" TEXT NOT NULL DEFAULT (CURRENT_TIMESTAMP),
    "date_running_since" TEXT NULL,
    "date_last_used" TEXT NULL,
    "date_state_verified" TEXT NULL,
    "project_id" TEXT NULL,
    "report_count" INTEGER NULL,
    "report_latest_utc" TEXT NULL,
    "date_reports_counted" TEXT NULL,
    "operation" TEXT NULL,
    "operation_task_arn" TEXT NULL,
    "operation_new_name" TEXT NULL,
    "date_operation_began" TEXT NULL,
    "auto_size" INTEGER NOT NULL,
    "size_move_to" TEXT NULL,
    "size_move_reason" TEXT NULL,
    "date_size_move_requested" TEXT NULL,
    "size_moved_from" TEXT NULL,
    "size_moved_reason" TEXT NULL,
    "date_size_moved" TEXT NULL
);


CREATE TABLE "tbl_pi_project_backup" (
    "pi_project_backup_id" TEXT NOT NULL CONSTRAINT "PK_tbl_pi_project_backup" PRIMARY KEY,
    "pi_project_id" TEXT NOT NULL,
    "tenant_id" TEXT NOT NULL,
    "name" TEXT NULL,
    "state" TEXT NULL,
    "is_safety" INTEGER NOT NULL,
    "object_key" TEXT NULL,
    "size_bytes" INTEGER NULL,
    "file_count" INTEGER NULL,
    "sha256" TEXT NULL,
    "image_commit" TEXT NULL,
    "event_count" INTEGER NULL,
    "case_count" INTEGER NULL,
    "created_by" TEXT NULL,
    "created_by_name" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_completed" TEXT NULL,
    "date_expires" TEXT NULL,
    "job_task_arn" TEXT NULL,
    "last_error" TEXT NULL,
    "date_last_restored" TEXT NULL,
    "last_restored_by" TEXT NULL,
    "last_restored_by_name" TEXT NULL
);


CREATE TABLE "tbl_pi_project_key" (
    "pi_project_key_id" TEXT NOT NULL CONSTRAINT "PK_tbl_pi_project_key" PRIMARY KEY,
    "pi_project_id" TEXT NOT NULL,
    "tenant_id" TEXT NOT NULL,
    "name" TEXT NULL,
    "key_hash" TEXT NULL,
    "key_prefix" TEXT NULL,
    "created_by" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_last_used" TEXT NULL,
    "date_revoked" TEXT NULL,
    "revoked_by" TEXT NULL
);


CREATE TABLE "tbl_pi_screen_visit" (
    "pi_screen_visit_id" TEXT NOT NULL CONSTRAINT "PK_tbl_pi_screen_visit" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "pi_project_id" TEXT NOT NULL,
    "user_id" TEXT NULL,
    "user_name" TEXT NULL,
    "screen" TEXT NULL,
    "status_code" INTEGER NOT NULL,
    "date_visited" TEXT NOT NULL
);


CREATE TABLE "tbl_recommendation" (
    "recommendation_id" TEXT NOT NULL CONSTRAINT "PK_tbl_recommendation" PRIMARY KEY,
    "date_created" TEXT NOT NULL,
    "project_id" TEXT NOT NULL,
    "recommendation_date" TEXT NOT NULL,
    "recommendation_status" INTEGER NOT NULL,
    "recommendation_type" INTEGER NOT NULL,
    "alert_block_id" TEXT NULL,
    "title" TEXT NULL,
    "description" TEXT NULL,
    "priority" INTEGER NOT NULL,
    "findings_url" TEXT NULL,
    "recommendation_source" TEXT NULL,
    "description_details" TEXT NULL,
    "task_id" TEXT NULL
);


CREATE TABLE "tbl_role" (
    "role_id" INTEGER NOT NULL CONSTRAINT "PK_tbl_role" PRIMARY KEY,
    "name" TEXT NULL,
    "normalized_name" TEXT NULL,
    "description" TEXT NULL,
    "date_created" TEXT NOT NULL
);


CREATE TABLE "tbl_saas_llm_license_account" (
    "license_id" TEXT NOT NULL CONSTRAINT "PK_tbl_saas_llm_license_account" PRIMARY KEY,
    "product_id" INTEGER NOT NULL,
    "product_name" TEXT NULL,
    "license_kind" TEXT NULL,
    "customer_email" TEXT NULL,
    "monthly_allowance" TEXT NOT NULL,
    "stop_limit_usd" TEXT NULL,
    "currency" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NOT NULL,
    "modified_by" TEXT NULL,
    "is_blocked" INTEGER NOT NULL,
    "blocked_at" TEXT NULL,
    "blocked_by" TEXT NULL,
    "block_reason" TEXT NULL,
    "models_restricted" INTEGER NOT NULL,
    "auto_topup_enabled" INTEGER NOT NULL,
    "auto_topup_below" TEXT NOT NULL,
    "auto_topup_amount" TEXT NOT NULL,
    "stripe_customer_id" TEXT NULL,
    "has_saved_card" INTEGER NOT NULL,
    "auto_topup_paused_reason" TEXT NULL,
    "auto_topup_paused_at" TEXT NULL
);


CREATE TABLE "tbl_saas_llm_license_payment" (
    "payment_id" TEXT NOT NULL CONSTRAINT "PK_tbl_saas_llm_license_payment" PRIMARY KEY,
    "license_id" TEXT NULL,
    "amount" TEXT NOT NULL,
    "currency" TEXT NULL,
    "credits" TEXT NOT NULL,
    "origin" TEXT NULL,
    "triggered_by_entry_id" TEXT NULL,
    "status" TEXT NULL,
    "stripe_checkout_session_id" TEXT NULL,
    "stripe_payment_intent_id" TEXT NULL,
    "stripe_invoice_id" TEXT NULL,
    "decline_code" TEXT NULL,
    "decline_reason" TEXT NULL,
    "topup_entry_id" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_updated" TEXT NOT NULL
);


CREATE TABLE "tbl_saas_llm_provider" (
    "llm_provider_id" TEXT NOT NULL CONSTRAINT "PK_tbl_saas_llm_provider" PRIMARY KEY,
    "name" TEXT NULL,
    "kind" TEXT NULL,
    "base_address" TEXT NULL,
    "region" TEXT NULL,
    "is_enabled" INTEGER NOT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NOT NULL,
    "modified_by" TEXT NULL
);


CREATE TABLE "tbl_saas_super_admin" (
    "super_admin_id" TEXT NOT NULL CONSTRAINT "PK_tbl_saas_super_admin" PRIMARY KEY,
    "email" TEXT NULL,
    "added_by" TEXT NULL,
    "date_added" TEXT NOT NULL
);


CREATE TABLE "tbl_saas_usage_payment" (
    "payment_id" TEXT NOT NULL CONSTRAINT "PK_tbl_saas_usage_payment" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "amount" TEXT NOT NULL,
    "currency" TEXT NULL,
    "credits" TEXT NOT NULL,
    "origin" TEXT NULL,
    "user_id" TEXT NULL,
    "triggered_by_entry_id" TEXT NULL,
    "status" TEXT NULL,
    "stripe_checkout_session_id" TEXT NULL,
    "stripe_payment_intent_id" TEXT NULL,
    "stripe_invoice_id" TEXT NULL,
    "decline_code" TEXT NULL,
    "decline_reason" TEXT NULL,
    "topup_entry_id" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_updated" TEXT NOT NULL
);


CREATE TABLE "tbl_saas_usage_region_spool" (
    "spool_id" TEXT NOT NULL CONSTRAINT "PK_tbl_saas_usage_region_spool" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "feature_kind" TEXT NULL,
    "run_reference" TEXT NULL,
    "payload" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "attempts" INTEGER NOT NULL,
    "last_attempt" TEXT NULL,
    "last_error" TEXT NULL
);


CREATE TABLE "tbl_secret_vault" (
    "secret_name" TEXT NOT NULL CONSTRAINT "PK_tbl_secret_vault" PRIMARY KEY,
    "secret_value" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL
);


CREATE TABLE "tbl_server_setting" (
    "setting_key" TEXT NOT NULL CONSTRAINT "PK_tbl_server_setting" PRIMARY KEY,
    "setting_name" TEXT NULL,
    "setting_description" TEXT NULL,
    "setting_value" TEXT NULL,
    "setting_type" TEXT NULL,
    "setting_selected_item" TEXT NULL,
    "is_encrypted" INTEGER NOT NULL,
    "category" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "modified_by" TEXT NULL
);


CREATE TABLE "tbl_signup_stripe_event" (
    "event_id" TEXT NOT NULL CONSTRAINT "PK_tbl_signup_stripe_event" PRIMARY KEY,
    "event_type" TEXT NULL,
    "region" TEXT NULL,
    "received_at" TEXT NOT NULL,
    "processed_at" TEXT NULL,
    "last_error" TEXT NULL
);


CREATE TABLE "tbl_tag" (
    "tag_id" TEXT NOT NULL CONSTRAINT "PK_tbl_tag" PRIMARY KEY,
    "entity_type_id" INTEGER NOT NULL,
    "object_id" TEXT NOT NULL,
    "tenant_id" TEXT NOT NULL,
    "is_system_tag" INTEGER NOT NULL,
    "tag_name" TEXT NULL,
    "tag_description" TEXT NULL,
    "date_created" TEXT NULL
);


CREATE TABLE "tbl_task" (
    "task_id" TEXT NOT NULL CONSTRAINT "PK_tbl_task" PRIMARY KEY,
    "date_created" TEXT NOT NULL,
    "project_id" TEXT NOT NULL,
    "task_number" INTEGER NOT NULL,
    "task_status_id" INTEGER NOT NULL,
    "task_type_id" INTEGER NOT NULL,
    "title" TEXT NULL,
    "description" TEXT NULL,
    "assigned_to" TEXT NULL,
    "created_by" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "modified_by" TEXT NULL,
    "deadline" TEXT NULL,
    "kanban_order" TEXT NOT NULL,
    "snozed_until" TEXT NULL
);


CREATE TABLE "tbl_tenant" (
    "tenant_id" TEXT NOT NULL CONSTRAINT "PK_tbl_tenant" PRIMARY KEY,
    "name" TEXT NULL,
    "display_name" TEXT NULL,
    "description" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "encryption_key" TEXT NULL,
    "api_secret" TEXT NULL,
    "aes_encryption_key" BLOB NULL,
    "aes_encryption_iv" BLOB NULL,
    "autoload" INTEGER NOT NULL,
    "template_tenant" INTEGER NOT NULL,
    "home_url" TEXT NULL,
    "tenant_disabled" INTEGER NOT NULL,
    "is_academic" INTEGER NOT NULL,
    "last_access_time" TEXT NOT NULL,
    "last_access_by_customer_time" TEXT NOT NULL,
    "allow_multi_region" INTEGER NOT NULL,
    "max_cases" INTEGER NULL,
    "pre_release" INTEGER NOT NULL,
    "max_analyst_count" INTEGER NOT NULL,
    "max_user_count" INTEGER NOT NULL,
    "public_tenant_code" TEXT NULL,
    "authentication_method" TEXT NULL,
    "authentication_settings" TEXT NULL,
    "expiration_date" TEXT NULL
);


CREATE TABLE "tbl_tiny_url" (
    "tiny_url_id" TEXT NOT NULL CONSTRAINT "PK_tbl_tiny_url" PRIMARY KEY,
    "date_created" TEXT NOT NULL,
    "expiry_date" TEXT NULL,
    "url_parameters" TEXT NULL,
    "url" TEXT NULL,
    "created_by" TEXT NULL
);


CREATE TABLE "tbl_transformer_extraction_run" (
    "transformer_extraction_run_id" INTEGER NOT NULL CONSTRAINT "PK_tbl_transformer_extraction_run" PRIMARY KEY AUTOINCREMENT,
    "tenant_name" TEXT NULL,
    "database_name" TEXT NULL,
    "dataset_id" TEXT NOT NULL,
    "transformer_filename" TEXT NULL,
    "desired_min_date" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "created_by" TEXT NULL
);


CREATE TABLE "tbl_transformer_query" (
    "transformer_query_id" TEXT NOT NULL CONSTRAINT "PK_tbl_transformer_query" PRIMARY KEY,
    "transformer_query_dll" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "process_name" TEXT NULL,
    "transformer_engine_version" INTEGER NOT NULL,
    "system_name" TEXT NULL,
    "release_notes" TEXT NULL,
    "package" BLOB NULL
);


CREATE TABLE "tbl_user_favorite" (
    "tbl_user_favorite_id" TEXT NOT NULL CONSTRAINT "PK_tbl_user_favorite" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "user_id" TEXT NOT NULL,
    "entity_type" TEXT NULL,
    "entity_id" TEXT NOT NULL,
    "date_created" TEXT NOT NULL
);


CREATE TABLE "tbl_version" (
    "version" INTEGER NOT NULL CONSTRAINT "PK_tbl_version" PRIMARY KEY
);


CREATE TABLE "tbl_warehouse_table_info" (
    "system" TEXT NOT NULL,
    "table_name" TEXT NOT NULL,
    "info" TEXT NULL,
    CONSTRAINT "PK_tbl_warehouse_table_info" PRIMARY KEY ("system", "table_name")
);


CREATE TABLE "tbl_weekly_report_log" (
    "weekly_report_log_id" TEXT NOT NULL CONSTRAINT "PK_tbl_weekly_report_log" PRIMARY KEY,
    "report_key" TEXT NULL,
    "week_start" TEXT NOT NULL,
    "sent_at" TEXT NOT NULL,
    "recipients" TEXT NULL,
    "status" TEXT NULL
);


CREATE TABLE "tbl_weekly_report_recipient" (
    "recipient_id" TEXT NOT NULL CONSTRAINT "PK_tbl_weekly_report_recipient" PRIMARY KEY,
    "report_key" TEXT NULL,
    "email" TEXT NULL,
    "added_at" TEXT NOT NULL
);


CREATE TABLE "AspNetRoleClaims" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AspNetRoleClaims" PRIMARY KEY AUTOINCREMENT,
    "RoleId" TEXT NOT NULL,
    "ClaimType" TEXT NOT NULL,
    "ClaimValue" TEXT NOT NULL,
    CONSTRAINT "FK_AspNetRoleClaims_AspNetRoles_RoleId" FOREIGN KEY ("RoleId") REFERENCES "AspNetRoles" ("Id") ON DELETE CASCADE
);


CREATE TABLE "AspNetUsers" (
    "Id" TEXT NOT NULL CONSTRAINT "PK_AspNetUsers" PRIMARY KEY,
    "ValdetorUserId" TEXT NOT NULL,
    "FirstName" TEXT NOT NULL,
    "LastName" TEXT NOT NULL,
    "Company" TEXT NOT NULL,
    "UserName" TEXT NOT NULL,
    "NormalizedUserName" TEXT NOT NULL,
    "Email" TEXT NOT NULL,
    "NormalizedEmail" TEXT NOT NULL,
    "EmailConfirmed" INTEGER NOT NULL,
    "PasswordHash" TEXT NOT NULL,
    "SecurityStamp" TEXT NOT NULL,
    "ConcurrencyStamp" TEXT NOT NULL,
    "PhoneNumber" TEXT NOT NULL,
    "PhoneNumberConfirmed" INTEGER NOT NULL,
    "TwoFactorEnabled" INTEGER NOT NULL,
    "LockoutEnd" TEXT NULL,
    "LockoutEnabled" INTEGER NOT NULL,
    "AccessFailedCount" INTEGER NOT NULL,
    "AspNetRoleId" TEXT NULL,
    CONSTRAINT "FK_AspNetUsers_AspNetRoles_AspNetRoleId" FOREIGN KEY ("AspNetRoleId") REFERENCES "AspNetRoles" ("Id")
);


CREATE TABLE "tbl_central_agent_activity_event" (
    "activity_event_id" TEXT NOT NULL CONSTRAINT "PK_tbl_central_agent_activity_event" PRIMARY KEY,
    "session_id" TEXT NOT NULL,
    "seq" INTEGER NOT NULL,
    "kind" TEXT NULL,
    "label" TEXT NULL,
    "detail_json" TEXT NULL,
    "ts" TEXT NOT NULL,
    CONSTRAINT "FK_tbl_central_agent_activity_event_tbl_central_agent_session_session_id" FOREIGN KEY ("session_id") REFERENCES "tbl_central_agent_session" ("session_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_central_agent_artifact" (
    "artifact_id" TEXT NOT NULL CONSTRAINT "PK_tbl_central_agent_artifact" PRIMARY KEY,
    "session_id" TEXT NOT NULL,
    "relative_path" TEXT NULL,
    "artifact_kind" TEXT NULL,
    "mime_type" TEXT NULL,
    "storage_kind" TEXT NULL,
    "content_bytes" BLOB NULL,
    "sha256" TEXT NULL,
    "size_bytes" INTEGER NOT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NOT NULL,
    CONSTRAINT "FK_tbl_central_agent_artifact_tbl_central_agent_session_session_id" FOREIGN KEY ("session_id") REFERENCES "tbl_central_agent_session" ("session_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_central_agent_chat_message" (
    "message_id" TEXT NOT NULL CONSTRAINT "PK_tbl_central_agent_chat_message" PRIMARY KEY,
    "session_id" TEXT NOT NULL,
    "seq" INTEGER NOT NULL,
    "role" TEXT NULL,
    "content" TEXT NULL,
    "tool_calls_json" TEXT NULL,
    "model_id" TEXT NULL,
    "input_tokens" INTEGER NULL,
    "output_tokens" INTEGER NULL,
    "date_created" TEXT NOT NULL,
    CONSTRAINT "FK_tbl_central_agent_chat_message_tbl_central_agent_session_session_id" FOREIGN KEY ("session_id") REFERENCES "tbl_central_agent_session" ("session_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_central_agent_lifecycle_event" (
    "event_id" TEXT NOT NULL CONSTRAINT "PK_tbl_central_agent_lifecycle_event" PRIMARY KEY,
    "session_id" TEXT NOT NULL,
    "event_kind" TEXT NULL,
    "task_arn" TEXT NULL,
    "detail_json" TEXT NULL,
    "ts" TEXT NOT NULL,
    CONSTRAINT "FK_tbl_central_agent_lifecycle_event_tbl_central_agent_session_session_id" FOREIGN KEY ("session_id") REFERENCES "tbl_central_agent_session" ("session_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_central_email_notification" (
    "notification_id" TEXT NOT NULL CONSTRAINT "PK_tbl_central_email_notification" PRIMARY KEY,
    "session_id" TEXT NOT NULL,
    "notification_kind" TEXT NULL,
    "recipient_email" TEXT NULL,
    "subject" TEXT NULL,
    "status" TEXT NULL,
    "error_message" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_sent" TEXT NULL,
    CONSTRAINT "FK_tbl_central_email_notification_tbl_central_agent_session_session_id" FOREIGN KEY ("session_id") REFERENCES "tbl_central_agent_session" ("session_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_gateway_job" (
    "job_id" TEXT NOT NULL CONSTRAINT "PK_tbl_gateway_job" PRIMARY KEY,
    "datasource_id" TEXT NOT NULL,
    "job_name" TEXT NULL,
    "job_command" TEXT NULL,
    "required_software_version" TEXT NULL,
    "software_download_url" TEXT NULL,
    "next_runtime" TEXT NOT NULL,
    "last_runtime" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "schedule_frequency" TEXT NULL,
    "schedule_start_time" TEXT NULL,
    "schedule_day_number" INTEGER NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "job_settings" TEXT NULL,
    "earliest_date" TEXT NULL,
    "warehouse_database" TEXT NULL,
    "last_execution_result" TEXT NULL,
    "group_name" TEXT NULL,
    "concurrent_jobs" INTEGER NULL,
    "extraction_type" TEXT NULL,
    "retry_counter" INTEGER NULL,
    "max_retrys" INTEGER NULL,
    "is_deleted" INTEGER NOT NULL,
    "no_stiching" INTEGER NOT NULL,
    "use_last_modified" INTEGER NOT NULL,
    "include_full_extraction" INTEGER NOT NULL,
    "package_id" TEXT NULL,
    "group_id" TEXT NULL,
    "system_name" TEXT NULL,
    "priority" INTEGER NULL,
    CONSTRAINT "FK_tbl_gateway_job_tbl_gateway_datasource_datasource_id" FOREIGN KEY ("datasource_id") REFERENCES "tbl_gateway_datasource" ("datasource_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_gateway_job_group" (
    "job_group_id" TEXT NOT NULL CONSTRAINT "PK_tbl_gateway_job_group" PRIMARY KEY,
    "name" TEXT NULL,
    "datasource_id" TEXT NOT NULL,
    "job_command" TEXT NULL,
    "required_software_version" TEXT NULL,
    "software_download_url" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "description" TEXT NULL,
    "schedule_frequency" TEXT NULL,
    "modified_by" TEXT NULL,
    "job_settings" TEXT NULL,
    "warehouse_database" TEXT NULL,
    "system_name" TEXT NULL,
    "extraction_type" TEXT NULL,
    "max_retrys" INTEGER NULL,
    "is_deleted" INTEGER NOT NULL,
    "concurrent_jobs" INTEGER NULL,
    "no_stiching" INTEGER NOT NULL,
    "use_last_modified" INTEGER NOT NULL,
    "package_id" TEXT NULL,
    "start_date" TEXT NOT NULL,
    "end_date" TEXT NOT NULL,
    "day_increment" INTEGER NOT NULL,
    "solution_type" TEXT NULL,
    CONSTRAINT "FK_tbl_gateway_job_group_tbl_gateway_datasource_datasource_id" FOREIGN KEY ("datasource_id") REFERENCES "tbl_gateway_datasource" ("datasource_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_package_item" (
    "package_item_id" INTEGER NOT NULL CONSTRAINT "PK_tbl_package_item" PRIMARY KEY AUTOINCREMENT,
    "package_id" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    "entity_type" INTEGER NOT NULL,
    "entity_id" TEXT NULL,
    "title" TEXT NULL,
    "description" TEXT NULL,
    "item_json" TEXT NULL,
    CONSTRAINT "FK_tbl_package_item_tbl_package_package_id" FOREIGN KEY ("package_id") REFERENCES "tbl_package" ("package_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_saas_llm_license_change" (
    "change_id" TEXT NOT NULL CONSTRAINT "PK_tbl_saas_llm_license_change" PRIMARY KEY,
    "license_id" TEXT NULL,
    "kind" TEXT NULL,
    "detail" TEXT NULL,
    "old_value" TEXT NULL,
    "new_value" TEXT NULL,
    "staff_member" TEXT NULL,
    "ts" TEXT NOT NULL,
    CONSTRAINT "FK_tbl_saas_llm_license_change_tbl_saas_llm_license_account_license_id" FOREIGN KEY ("license_id") REFERENCES "tbl_saas_llm_license_account" ("license_id")
);


CREATE TABLE "tbl_saas_llm_license_entry" (
    "entry_id" TEXT NOT NULL CONSTRAINT "PK_tbl_saas_llm_license_entry" PRIMARY KEY,
    "license_id" TEXT NULL,
    "kind" TEXT NULL,
    "period" TEXT NULL,
    "amount" TEXT NOT NULL,
    "cost_usd" TEXT NULL,
    "factor" TEXT NULL,
    "cost_event_id" TEXT NULL,
    "origin" TEXT NULL,
    "staff_member" TEXT NULL,
    "note" TEXT NULL,
    "ts" TEXT NOT NULL,
    "triggered_by_entry_id" TEXT NULL,
    "payment_kind" TEXT NULL,
    "payment_reference" TEXT NULL,
    CONSTRAINT "FK_tbl_saas_llm_license_entry_tbl_central_cost_event_cost_event_id" FOREIGN KEY ("cost_event_id") REFERENCES "tbl_central_cost_event" ("event_id"),
    CONSTRAINT "FK_tbl_saas_llm_license_entry_tbl_saas_llm_license_account_license_id" FOREIGN KEY ("license_id") REFERENCES "tbl_saas_llm_license_account" ("license_id")
);


CREATE TABLE "tbl_saas_llm_model" (
    "llm_model_id" TEXT NOT NULL CONSTRAINT "PK_tbl_saas_llm_model" PRIMARY KEY,
    "name" TEXT NULL,
    "llm_provider_id" TEXT NOT NULL,
    "provider_model" TEXT NULL,
    "dialects" TEXT NULL,
    "supports_tools" INTEGER NOT NULL,
    "supports_pictures" INTEGER NOT NULL,
    "context_window" INTEGER NOT NULL,
    "max_output_tokens" INTEGER NOT NULL,
    "is_offered" INTEGER NOT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NOT NULL,
    "modified_by" TEXT NULL,
    CONSTRAINT "FK_tbl_saas_llm_model_tbl_saas_llm_provider_llm_provider_id" FOREIGN KEY ("llm_provider_id") REFERENCES "tbl_saas_llm_provider" ("llm_provider_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_tag_object" (
    "tag_id" TEXT NOT NULL,
    "object_id" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    CONSTRAINT "PK_tbl_tag_object" PRIMARY KEY ("tag_id", "object_id"),
    CONSTRAINT "FK_tbl_tag_object_tbl_tag_tag_id" FOREIGN KEY ("tag_id") REFERENCES "tbl_tag" ("tag_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_bpmn_audit_event" (
    "bpmn_audit_event_id" TEXT NOT NULL CONSTRAINT "PK_tbl_bpmn_audit_event" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "bpmn_diagram_id" TEXT NULL,
    "event_type" TEXT NULL,
    "actor_user_id" TEXT NULL,
    "at" TEXT NOT NULL,
    "details_json" TEXT NULL,
    CONSTRAINT "FK_tbl_bpmn_audit_event_tbl_tenant_tenant_id" FOREIGN KEY ("tenant_id") REFERENCES "tbl_tenant" ("tenant_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_saas_usage_tenant" (
    "tenant_id" TEXT NOT NULL CONSTRAINT "PK_tbl_saas_usage_tenant" PRIMARY KEY,
    "region" TEXT NULL,
    "home_tenant_id" TEXT NULL,
    "tenant_name" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NOT NULL,
    CONSTRAINT "FK_tbl_saas_usage_tenant_tbl_tenant_home_tenant_id" FOREIGN KEY ("home_tenant_id") REFERENCES "tbl_tenant" ("tenant_id")
);


CREATE TABLE "tbl_tenant_setting" (
    "tenant_id" TEXT NOT NULL,
    "setting_key" TEXT NOT NULL,
    "setting_name" TEXT NULL,
    "setting_description" TEXT NULL,
    "setting_value" TEXT NULL,
    "setting_type" TEXT NULL,
    "setting_selected_item" TEXT NULL,
    "is_encrypted" INTEGER NOT NULL,
    "category" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "modified_by" TEXT NULL,
    CONSTRAINT "PK_tbl_tenant_setting" PRIMARY KEY ("tenant_id", "setting_key"),
    CONSTRAINT "FK_tbl_tenant_setting_tbl_tenant_tenant_id" FOREIGN KEY ("tenant_id") REFERENCES "tbl_tenant" ("tenant_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_user" (
    "user_id" TEXT NOT NULL CONSTRAINT "PK_tbl_user" PRIMARY KEY,
    "user_adb2c_key" TEXT NOT NULL,
    "role_id" INTEGER NOT NULL,
    "display_name" TEXT NULL,
    "emails" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "disabled" INTEGER NOT NULL,
    "accept_terms" INTEGER NOT NULL,
    "last_login" TEXT NOT NULL,
    "is_service_account" INTEGER NOT NULL,
    "home_tenant_id" TEXT NULL,
    CONSTRAINT "FK_tbl_user_tbl_role_role_id" FOREIGN KEY ("role_id") REFERENCES "tbl_role" ("role_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_user_tbl_tenant_home_tenant_id" FOREIGN KEY ("home_tenant_id") REFERENCES "tbl_tenant" ("tenant_id")
);


CREATE TABLE "AspNetUserClaims" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AspNetUserClaims" PRIMARY KEY AUTOINCREMENT,
    "UserId" TEXT NOT NULL,
    "ClaimType" TEXT NOT NULL,
    "ClaimValue" TEXT NOT NULL,
    CONSTRAINT "FK_AspNetUserClaims_AspNetUsers_UserId" FOREIGN KEY ("UserId") REFERENCES "AspNetUsers" ("Id") ON DELETE CASCADE
);


CREATE TABLE "AspNetUserLogins" (
    "LoginProvider" TEXT NOT NULL,
    "ProviderKey" TEXT NOT NULL,
    "ProviderDisplayName" TEXT NOT NULL,
    "UserId" TEXT NOT NULL,
    CONSTRAINT "PK_AspNetUserLogins" PRIMARY KEY ("LoginProvider", "ProviderKey"),
    CONSTRAINT "FK_AspNetUserLogins_AspNetUsers_UserId" FOREIGN KEY ("UserId") REFERENCES "AspNetUsers" ("Id") ON DELETE CASCADE
);


CREATE TABLE "AspNetUserTokens" (
    "UserId" TEXT NOT NULL,
    "LoginProvider" TEXT NOT NULL,
    "Name" TEXT NOT NULL,
    "Value" TEXT NOT NULL,
    CONSTRAINT "PK_AspNetUserTokens" PRIMARY KEY ("UserId", "LoginProvider", "Name"),
    CONSTRAINT "FK_AspNetUserTokens_AspNetUsers_UserId" FOREIGN KEY ("UserId") REFERENCES "AspNetUsers" ("Id") ON DELETE CASCADE
);


CREATE TABLE "tbl_gateway_job_action" (
    "job_action_id" TEXT NOT NULL CONSTRAINT "PK_tbl_gateway_job_action" PRIMARY KEY,
    "date_created" TEXT NOT NULL,
    "job_id" TEXT NOT NULL,
    "action" TEXT NULL,
    "source" TEXT NULL,
    "notes" TEXT NULL,
    CONSTRAINT "FK_tbl_gateway_job_action_tbl_gateway_job_job_id" FOREIGN KEY ("job_id") REFERENCES "tbl_gateway_job" ("job_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_gateway_job_execution" (
    "execution_id" TEXT NOT NULL CONSTRAINT "PK_tbl_gateway_job_execution" PRIMARY KEY,
    "date_created" TEXT NOT NULL,
    "job_id" TEXT NOT NULL,
    "date_started" TEXT NOT NULL,
    "date_ended" TEXT NOT NULL,
    "result" TEXT NULL,
    "message" TEXT NULL,
    "execution_state" TEXT NULL,
    "stitch_result" TEXT NULL,
    "stitch_notes" TEXT NULL,
    "stitch_started" TEXT NULL,
    "stitch_ended" TEXT NULL,
    "transform_result" TEXT NULL,
    "transform_notes" TEXT NULL,
    "transform_started" TEXT NULL,
    "transform_ended" TEXT NULL,
    CONSTRAINT "FK_tbl_gateway_job_execution_tbl_gateway_job_job_id" FOREIGN KEY ("job_id") REFERENCES "tbl_gateway_job" ("job_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_saas_llm_license_model" (
    "license_id" TEXT NOT NULL,
    "llm_model_id" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    "created_by" TEXT NULL,
    CONSTRAINT "PK_tbl_saas_llm_license_model" PRIMARY KEY ("license_id", "llm_model_id"),
    CONSTRAINT "FK_tbl_saas_llm_license_model_tbl_saas_llm_license_account_license_id" FOREIGN KEY ("license_id") REFERENCES "tbl_saas_llm_license_account" ("license_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_saas_llm_license_model_tbl_saas_llm_model_llm_model_id" FOREIGN KEY ("llm_model_id") REFERENCES "tbl_saas_llm_model" ("llm_model_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_saas_usage_account" (
    "tenant_id" TEXT NOT NULL CONSTRAINT "PK_tbl_saas_usage_account" PRIMARY KEY,
    "monthly_allowance" TEXT NOT NULL,
    "currency" TEXT NULL,
    "auto_topup_enabled" INTEGER NOT NULL,
    "auto_topup_below" TEXT NOT NULL,
    "auto_topup_amount" TEXT NOT NULL,
    "stop_limit_usd" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    "created_by" TEXT NULL,
    "date_modified" TEXT NOT NULL,
    "modified_by" TEXT NULL,
    "stripe_customer_id" TEXT NULL,
    "has_saved_card" INTEGER NOT NULL,
    "auto_topup_paused_reason" TEXT NULL,
    "auto_topup_paused_at" TEXT NULL,
    CONSTRAINT "FK_tbl_saas_usage_account_tbl_saas_usage_tenant_tenant_id" FOREIGN KEY ("tenant_id") REFERENCES "tbl_saas_usage_tenant" ("tenant_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_saas_usage_entry" (
    "entry_id" TEXT NOT NULL CONSTRAINT "PK_tbl_saas_usage_entry" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "kind" TEXT NULL,
    "period" TEXT NULL,
    "amount" TEXT NOT NULL,
    "cost_usd" TEXT NULL,
    "factor" TEXT NULL,
    "cost_event_id" TEXT NULL,
    "user_id" TEXT NULL,
    "project_id" TEXT NULL,
    "feature_kind" TEXT NULL,
    "run_reference" TEXT NULL,
    "origin" TEXT NULL,
    "payment_kind" TEXT NULL,
    "payment_reference" TEXT NULL,
    "triggered_by_entry_id" TEXT NULL,
    "note" TEXT NULL,
    "ts" TEXT NOT NULL,
    CONSTRAINT "FK_tbl_saas_usage_entry_tbl_central_cost_event_cost_event_id" FOREIGN KEY ("cost_event_id") REFERENCES "tbl_central_cost_event" ("event_id"),
    CONSTRAINT "FK_tbl_saas_usage_entry_tbl_saas_usage_entry_triggered_by_entry_id" FOREIGN KEY ("triggered_by_entry_id") REFERENCES "tbl_saas_usage_entry" ("entry_id"),
    CONSTRAINT "FK_tbl_saas_usage_entry_tbl_saas_usage_tenant_tenant_id" FOREIGN KEY ("tenant_id") REFERENCES "tbl_saas_usage_tenant" ("tenant_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_saas_usage_notification" (
    "notification_id" TEXT NOT NULL CONSTRAINT "PK_tbl_saas_usage_notification" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "kind" TEXT NULL,
    "dedupe_key" TEXT NULL,
    "recipient" TEXT NULL,
    "subject" TEXT NULL,
    "status" TEXT NULL,
    "error_message" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_sent" TEXT NULL,
    CONSTRAINT "FK_tbl_saas_usage_notification_tbl_saas_usage_tenant_tenant_id" FOREIGN KEY ("tenant_id") REFERENCES "tbl_saas_usage_tenant" ("tenant_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_saas_usage_region_tenant" (
    "tenant_id" TEXT NOT NULL CONSTRAINT "PK_tbl_saas_usage_region_tenant" PRIMARY KEY,
    "agent_own_provider" INTEGER NOT NULL,
    "email_language" TEXT NULL,
    "date_modified" TEXT NOT NULL,
    CONSTRAINT "FK_tbl_saas_usage_region_tenant_tbl_saas_usage_tenant_tenant_id" FOREIGN KEY ("tenant_id") REFERENCES "tbl_saas_usage_tenant" ("tenant_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_app" (
    "app_id" TEXT NOT NULL CONSTRAINT "PK_tbl_app" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "name" TEXT NULL,
    "description" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "thumbnail" TEXT NULL,
    CONSTRAINT "FK_tbl_app_tbl_tenant_tenant_id" FOREIGN KEY ("tenant_id") REFERENCES "tbl_tenant" ("tenant_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_app_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id"),
    CONSTRAINT "FK_tbl_app_tbl_user_modified_by" FOREIGN KEY ("modified_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_block_template" (
    "block_template_id" TEXT NOT NULL CONSTRAINT "PK_tbl_block_template" PRIMARY KEY,
    "blocktype_id" INTEGER NOT NULL,
    "block_title" TEXT NULL,
    "block_description" TEXT NULL,
    "block_operator_name" TEXT NULL,
    "selector_operator_name" TEXT NULL,
    "block_settings" TEXT NULL,
    "format_settings" TEXT NULL,
    "selected_by_default" INTEGER NOT NULL,
    "hidden" INTEGER NOT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "is_draft" INTEGER NOT NULL,
    CONSTRAINT "FK_tbl_block_template_tbl_blocktype_blocktype_id" FOREIGN KEY ("blocktype_id") REFERENCES "tbl_blocktype" ("blocktype_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_block_template_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id"),
    CONSTRAINT "FK_tbl_block_template_tbl_user_modified_by" FOREIGN KEY ("modified_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_dataset_history" (
    "dataset_id" TEXT NOT NULL,
    "history_date_time" TEXT NOT NULL,
    "created_by" TEXT NULL,
    CONSTRAINT "PK_tbl_dataset_history" PRIMARY KEY ("dataset_id", "history_date_time"),
    CONSTRAINT "FK_tbl_dataset_history_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_dataset_pipeline" (
    "dataset_pipeline_id" TEXT NOT NULL CONSTRAINT "PK_tbl_dataset_pipeline" PRIMARY KEY,
    "name" TEXT NULL,
    "description" TEXT NULL,
    "tenant_id" TEXT NOT NULL,
    "selector_id" TEXT NOT NULL,
    "enrichment_id" TEXT NOT NULL,
    "target_dataset_id" TEXT NOT NULL,
    "created_date" TEXT NOT NULL,
    "created_by" TEXT NULL,
    CONSTRAINT "FK_tbl_dataset_pipeline_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_dataset_pipeline_queue" (
    "dataset_pipeline_queue_id" INTEGER NOT NULL CONSTRAINT "PK_tbl_dataset_pipeline_queue" PRIMARY KEY AUTOINCREMENT,
    "dataset_pipeline_id" TEXT NOT NULL,
    "created_date" TEXT NOT NULL DEFAULT (CURRENT_TIMESTAMP),
    "created_by" TEXT NULL,
    "run_result" TEXT NULL,
    "machine_name" TEXT NULL,
    "run_seconds" INTEGER NULL,
    "error_text" TEXT NULL,
    "output_text" TEXT NULL,
    "execution_id" TEXT NOT NULL,
    CONSTRAINT "FK_tbl_dataset_pipeline_queue_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_dataset_selector" (
    "dataset_selector_id" TEXT NOT NULL CONSTRAINT "PK_tbl_dataset_selector" PRIMARY KEY,
    "dataset_id" TEXT NOT NULL,
    "history_datetime" TEXT NULL,
    "history_day_offset" INTEGER NULL,
    "created_date" TEXT NOT NULL,
    "created_by" TEXT NULL,
    CONSTRAINT "FK_tbl_dataset_selector_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_dataset_step" (
    "dataset_step_id" TEXT NOT NULL CONSTRAINT "PK_tbl_dataset_step" PRIMARY KEY,
    "is_completed" INTEGER NOT NULL,
    "human_recognized_error" TEXT NULL
);


CREATE TABLE "tbl_enrichment" (
    "enrichment_id" TEXT NOT NULL CONSTRAINT "PK_tbl_enrichment" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "project_id" TEXT NULL,
    "deleted_in_cloud" INTEGER NOT NULL,
    "name" TEXT NULL,
    "description" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "copied_from_id" TEXT NULL,
    CONSTRAINT "FK_tbl_enrichment_tbl_tenant_tenant_id" FOREIGN KEY ("tenant_id") REFERENCES "tbl_tenant" ("tenant_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_enrichment_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id"),
    CONSTRAINT "FK_tbl_enrichment_tbl_user_modified_by" FOREIGN KEY ("modified_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_enrichment_notebook" (
    "enrichment_notebook_id" TEXT NOT NULL CONSTRAINT "PK_tbl_enrichment_notebook" PRIMARY KEY,
    "enrichment_id" TEXT NOT NULL,
    "name" TEXT NULL,
    "description" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "notebook_type" INTEGER NULL,
    "notebook_order" TEXT NOT NULL,
    "engine_generated" INTEGER NOT NULL,
    "copied_from_id" TEXT NULL,
    CONSTRAINT "FK_tbl_enrichment_notebook_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id"),
    CONSTRAINT "FK_tbl_enrichment_notebook_tbl_user_modified_by" FOREIGN KEY ("modified_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_group_user" (
    "group_id" TEXT NOT NULL,
    "user_id" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    "created_by" TEXT NULL,
    CONSTRAINT "PK_tbl_group_user" PRIMARY KEY ("group_id", "user_id"),
    CONSTRAINT "FK_tbl_group_user_tbl_group_group_id" FOREIGN KEY ("group_id") REFERENCES "tbl_group" ("group_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_group_user_tbl_user_user_id" FOREIGN KEY ("user_id") REFERENCES "tbl_user" ("user_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_notification" (
    "notification_id" TEXT NOT NULL CONSTRAINT "PK_tbl_notification" PRIMARY KEY,
    "date_created" TEXT NOT NULL,
    "created_by" TEXT NOT NULL,
    "title" TEXT NULL,
    "body" TEXT NULL,
    "linked_record_id" TEXT NULL,
    "linked_record_type" INTEGER NULL,
    "tenant_id" TEXT NULL,
    "project_id" TEXT NULL,
    "user_id" TEXT NULL,
    "is_global" INTEGER NOT NULL,
    "summary" TEXT NULL,
    CONSTRAINT "FK_tbl_notification_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_project" (
    "project_id" TEXT NOT NULL CONSTRAINT "PK_tbl_project" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "name" TEXT NULL,
    "description" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "thumbnail" TEXT NULL,
    "format_version" INTEGER NOT NULL,
    "format_version_updated_at" TEXT NULL,
    "migrated_by_studio_version" TEXT NULL,
    "has_process_mining" INTEGER NOT NULL,
    "has_bpmn" INTEGER NOT NULL,
    "has_pi" INTEGER NOT NULL,
    CONSTRAINT "FK_tbl_project_tbl_tenant_tenant_id" FOREIGN KEY ("tenant_id") REFERENCES "tbl_tenant" ("tenant_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_project_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id"),
    CONSTRAINT "FK_tbl_project_tbl_user_modified_by" FOREIGN KEY ("modified_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_tenant_user_setting" (
    "tenant_id" TEXT NOT NULL,
    "user_id" TEXT NOT NULL,
    "setting_name" TEXT NOT NULL,
    "setting_value" TEXT NULL,
    "category" TEXT NULL,
    "date_created" TEXT NOT NULL,
    CONSTRAINT "PK_tbl_tenant_user_setting" PRIMARY KEY ("tenant_id", "user_id", "setting_name"),
    CONSTRAINT "FK_tbl_tenant_user_setting_tbl_user_user_id" FOREIGN KEY ("user_id") REFERENCES "tbl_user" ("user_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_tiny_url_user" (
    "tiny_url_id" TEXT NOT NULL,
    "user_id" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    CONSTRAINT "PK_tbl_tiny_url_user" PRIMARY KEY ("tiny_url_id", "user_id"),
    CONSTRAINT "FK_tbl_tiny_url_user_tbl_tiny_url_tiny_url_id" FOREIGN KEY ("tiny_url_id") REFERENCES "tbl_tiny_url" ("tiny_url_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_tiny_url_user_tbl_user_user_id" FOREIGN KEY ("user_id") REFERENCES "tbl_user" ("user_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_user_external_auth" (
    "user_external_auth_id" TEXT NOT NULL CONSTRAINT "PK_tbl_user_external_auth" PRIMARY KEY,
    "user_id" TEXT NOT NULL,
    "tenant_id" TEXT NOT NULL,
    "external_provider" TEXT NULL,
    "external_user_id" TEXT NULL,
    "external_email" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "metadata" TEXT NULL,
    CONSTRAINT "FK_tbl_user_external_auth_tbl_tenant_tenant_id" FOREIGN KEY ("tenant_id") REFERENCES "tbl_tenant" ("tenant_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_user_external_auth_tbl_user_user_id" FOREIGN KEY ("user_id") REFERENCES "tbl_user" ("user_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_user_setting" (
    "user_id" TEXT NOT NULL,
    "setting_name" TEXT NOT NULL,
    "setting_value" TEXT NULL,
    "category" TEXT NULL,
    "date_created" TEXT NOT NULL,
    CONSTRAINT "PK_tbl_user_setting" PRIMARY KEY ("user_id", "setting_name"),
    CONSTRAINT "FK_tbl_user_setting_tbl_user_user_id" FOREIGN KEY ("user_id") REFERENCES "tbl_user" ("user_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_user_tenant" (
    "user_id" TEXT NOT NULL,
    "tenant_id" TEXT NOT NULL,
    "created_date" TEXT NOT NULL,
    CONSTRAINT "PK_tbl_user_tenant" PRIMARY KEY ("user_id", "tenant_id"),
    CONSTRAINT "FK_tbl_user_tenant_tbl_tenant_tenant_id" FOREIGN KEY ("tenant_id") REFERENCES "tbl_tenant" ("tenant_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_user_tenant_tbl_user_user_id" FOREIGN KEY ("user_id") REFERENCES "tbl_user" ("user_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_saas_usage_account_change" (
    "change_id" TEXT NOT NULL CONSTRAINT "PK_tbl_saas_usage_account_change" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "kind" TEXT NULL,
    "old_value" TEXT NULL,
    "new_value" TEXT NULL,
    "reason" TEXT NULL,
    "changed_by" TEXT NULL,
    "changed_at" TEXT NOT NULL,
    CONSTRAINT "FK_tbl_saas_usage_account_change_tbl_saas_usage_account_tenant_id" FOREIGN KEY ("tenant_id") REFERENCES "tbl_saas_usage_account" ("tenant_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_saas_usage_tenant_admin" (
    "tenant_id" TEXT NOT NULL,
    "email" TEXT NOT NULL,
    "name" TEXT NULL,
    CONSTRAINT "PK_tbl_saas_usage_tenant_admin" PRIMARY KEY ("tenant_id", "email"),
    CONSTRAINT "FK_tbl_saas_usage_tenant_admin_tbl_saas_usage_region_tenant_tenant_id" FOREIGN KEY ("tenant_id") REFERENCES "tbl_saas_usage_region_tenant" ("tenant_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_app_item" (
    "app_item_id" TEXT NOT NULL CONSTRAINT "PK_tbl_app_item" PRIMARY KEY,
    "app_id" TEXT NOT NULL,
    "app_item_category_id" TEXT NULL,
    "item_order" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    "entity_type" INTEGER NOT NULL,
    "entity_id" TEXT NULL,
    "title" TEXT NULL,
    "description" TEXT NULL,
    "item_json" TEXT NULL,
    CONSTRAINT "FK_tbl_app_item_tbl_app_app_id" FOREIGN KEY ("app_id") REFERENCES "tbl_app" ("app_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_app_item_category" (
    "app_item_category_id" TEXT NOT NULL CONSTRAINT "PK_tbl_app_item_category" PRIMARY KEY,
    "app_id" TEXT NOT NULL,
    "category_order" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    "title" TEXT NULL,
    "description" TEXT NULL,
    CONSTRAINT "FK_tbl_app_item_category_tbl_app_app_id" FOREIGN KEY ("app_id") REFERENCES "tbl_app" ("app_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_app_permission" (
    "app_permission_id" TEXT NOT NULL CONSTRAINT "PK_tbl_app_permission" PRIMARY KEY,
    "app_id" TEXT NOT NULL,
    "user_id" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    "created_by" TEXT NULL,
    "is_owner" INTEGER NOT NULL,
    CONSTRAINT "FK_tbl_app_permission_tbl_app_app_id" FOREIGN KEY ("app_id") REFERENCES "tbl_app" ("app_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_app_permission_tbl_user_user_id" FOREIGN KEY ("user_id") REFERENCES "tbl_user" ("user_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_app_setting" (
    "app_id" TEXT NOT NULL,
    "setting_key" TEXT NOT NULL,
    "setting_name" TEXT NULL,
    "setting_description" TEXT NULL,
    "setting_value" TEXT NULL,
    "setting_type" TEXT NULL,
    "category" TEXT NULL,
    "created_by" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "modified_by" TEXT NULL,
    CONSTRAINT "PK_tbl_app_setting" PRIMARY KEY ("app_id", "setting_key"),
    CONSTRAINT "FK_tbl_app_setting_tbl_app_app_id" FOREIGN KEY ("app_id") REFERENCES "tbl_app" ("app_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_action" (
    "action_id" TEXT NOT NULL CONSTRAINT "PK_tbl_action" PRIMARY KEY,
    "project_id" TEXT NOT NULL,
    "action_name" TEXT NULL,
    "description" TEXT NULL,
    "disabled" INTEGER NOT NULL,
    "max_run_time" INTEGER NOT NULL,
    "on_error_action_id" TEXT NULL,
    "parameter_json" TEXT NULL,
    "output_json" TEXT NULL,
    "next_run_time" TEXT NULL,
    "last_run_time" TEXT NULL,
    "last_run_result" TEXT NULL,
    "action_status" TEXT NULL,
    "date_created" TEXT NOT NULL DEFAULT (CURRENT_TIMESTAMP),
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    CONSTRAINT "FK_tbl_action_tbl_project_project_id" FOREIGN KEY ("project_id") REFERENCES "tbl_project" ("project_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_action_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id"),
    CONSTRAINT "FK_tbl_action_tbl_user_modified_by" FOREIGN KEY ("modified_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_ai_investigation" (
    "ai_investigation_id" TEXT NOT NULL CONSTRAINT "PK_tbl_ai_investigation" PRIMARY KEY,
    "project_id" TEXT NOT NULL,
    "tenant_id" TEXT NOT NULL,
    "name" TEXT NULL,
    "description" TEXT NULL,
    "agent_backend" TEXT NULL,
    "agent_model" TEXT NULL,
    "reporting_package" TEXT NULL,
    "sandbox_path" TEXT NULL,
    "last_run_started_at" TEXT NULL,
    "last_run_finished_at" TEXT NULL,
    "email_when_done" INTEGER NOT NULL,
    "created_by" TEXT NULL,
    "last_run_status" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    CONSTRAINT "FK_tbl_ai_investigation_tbl_project_project_id" FOREIGN KEY ("project_id") REFERENCES "tbl_project" ("project_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_bpmn_ai_investigation" (
    "bpmn_ai_investigation_id" TEXT NOT NULL CONSTRAINT "PK_tbl_bpmn_ai_investigation" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "project_id" TEXT NOT NULL,
    "name" TEXT NULL,
    "description" TEXT NULL,
    "sandbox_path" TEXT NULL,
    "agent_backend" TEXT NULL,
    "agent_model" TEXT NULL,
    "last_run_status" TEXT NULL,
    "last_run_started_at" TEXT NULL,
    "last_run_finished_at" TEXT NULL,
    "created_by" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NOT NULL,
    "last_outputs_synced_at" TEXT NULL,
    "email_when_done" INTEGER NOT NULL,
    CONSTRAINT "FK_tbl_bpmn_ai_investigation_tbl_project_project_id" FOREIGN KEY ("project_id") REFERENCES "tbl_project" ("project_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_bpmn_diagram" (
    "bpmn_diagram_id" TEXT NOT NULL CONSTRAINT "PK_tbl_bpmn_diagram" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "name" TEXT NULL,
    "description" TEXT NULL,
    "lifecycle_state" TEXT NULL,
    "owner_user_id" TEXT NULL,
    "created_at" TEXT NOT NULL,
    "created_by_user_id" TEXT NULL,
    "date_modified" TEXT NULL,
    "modified_by_user_id" TEXT NULL,
    "current_revision_number" INTEGER NOT NULL,
    "submitted_for_review_at" TEXT NULL,
    "published_at" TEXT NULL,
    "next_reapproval_due_at" TEXT NULL,
    "reapproval_cadence_days" INTEGER NULL,
    "project_id" TEXT NOT NULL,
    CONSTRAINT "FK_tbl_bpmn_diagram_tbl_project_project_id" FOREIGN KEY ("project_id") REFERENCES "tbl_project" ("project_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_copilot_notebook_run" (
    "copilot_notebook_run_id" TEXT NOT NULL CONSTRAINT "PK_tbl_copilot_notebook_run" PRIMARY KEY,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "project_id" TEXT NOT NULL,
    "notebook_id" TEXT NULL,
    "dataset_id" TEXT NULL,
    "investigation_id" TEXT NULL,
    "notebook_template_id" TEXT NULL,
    "output_text" TEXT NULL,
    "status_indicator" INTEGER NOT NULL,
    "error_counter" INTEGER NOT NULL,
    "run_counter" INTEGER NOT NULL,
    CONSTRAINT "FK_tbl_copilot_notebook_run_tbl_project_project_id" FOREIGN KEY ("project_id") REFERENCES "tbl_project" ("project_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_dashboard" (
    "dashboard_id" TEXT NOT NULL CONSTRAINT "PK_tbl_dashboard" PRIMARY KEY,
    "project_id" TEXT NOT NULL,
    "name" TEXT NULL,
    "description" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NOT NULL,
    "modified_by" TEXT NULL,
    "thumbnail_url" TEXT NULL,
    "dashboard_order" TEXT NOT NULL,
    "is_notebook_dashboard" INTEGER NOT NULL,
    "is_operation_center" INTEGER NOT NULL,
    "last_view_time" TEXT NOT NULL,
    "copilot_initial_status" INTEGER NOT NULL,
    "dashboard_type" INTEGER NULL,
    "dashboard_package" BLOB NULL,
    CONSTRAINT "FK_tbl_dashboard_tbl_project_project_id" FOREIGN KEY ("project_id") REFERENCES "tbl_project" ("project_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_dashboard_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_dashboard_tbl_user_modified_by" FOREIGN KEY ("modified_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_dataset" (
    "dataset_id" TEXT NOT NULL CONSTRAINT "PK_tbl_dataset" PRIMARY KEY,
    "dataset_name" TEXT NULL,
    "dataset_description" TEXT NULL,
    "original_file_name" TEXT NULL,
    "original_file_type" INTEGER NULL,
    "original_file_size" INTEGER NULL,
    "original_file_compressed_size" INTEGER NULL,
    "binary_file_size" INTEGER NOT NULL,
    "project_id" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "case_id_column_name" TEXT NULL,
    "activity_column_name" TEXT NULL,
    "time_column_name" TEXT NULL,
    "resource_column_name" TEXT NULL,
    "begin_time_column_name" TEXT NULL,
    "expected_order_column_name" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "use_date_only_sorting" INTEGER NOT NULL,
    "use_only_event_columns" INTEGER NOT NULL,
    "process_name" TEXT NULL,
    "freeze_current_datetime" TEXT NULL,
    "derived_attribute_version" TEXT NULL,
    "process_attribute_version" INTEGER NOT NULL,
    "engine_attribute_version" INTEGER NOT NULL,
    "is_local_time" INTEGER NOT NULL,
    "source" TEXT NULL,
    "format_version" INTEGER NOT NULL,
    "migration_error" TEXT NULL,
    "migration_attempted_at" TEXT NULL,
    CONSTRAINT "FK_tbl_dataset_tbl_project_project_id" FOREIGN KEY ("project_id") REFERENCES "tbl_project" ("project_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_dataset_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id"),
    CONSTRAINT "FK_tbl_dataset_tbl_user_modified_by" FOREIGN KEY ("modified_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_insight" (
    "insight_id" TEXT NOT NULL CONSTRAINT "PK_tbl_insight" PRIMARY KEY,
    "insight_title" TEXT NULL,
    "insight_summary" TEXT NULL,
    "insight_description" TEXT NULL,
    "insight_analysis" TEXT NULL,
    "insight_interest" INTEGER NOT NULL,
    "project_id" TEXT NOT NULL,
    "insight_icon" TEXT NULL,
    "is_draft" INTEGER NOT NULL,
    "date_created" TEXT NOT NULL,
    "date_updated" TEXT NULL,
    "notebook_link_id" TEXT NULL,
    "block_link_id" TEXT NULL,
    CONSTRAINT "FK_tbl_insight_tbl_project_project_id" FOREIGN KEY ("project_id") REFERENCES "tbl_project" ("project_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_opportunity" (
    "opportunity_id" TEXT NOT NULL CONSTRAINT "PK_tbl_opportunity" PRIMARY KEY,
    "project_id" TEXT NOT NULL,
    "opportunity_title" TEXT NULL,
    "opportunity_summary" TEXT NULL,
    "opportunity_description" TEXT NULL,
    "opportunity_analysis" TEXT NULL,
    "opportunity_priority" TEXT NULL,
    "opportunity_effort" TEXT NULL,
    "opportunity_business_value" INTEGER NOT NULL,
    "opportunity_icon" TEXT NULL,
    "is_draft" INTEGER NOT NULL,
    "date_created" TEXT NOT NULL,
    "date_updated" TEXT NULL,
    "notebook_link_id" TEXT NULL,
    "block_link_id" TEXT NULL,
    "opportunity_valdetor_suggestion" TEXT NULL,
    CONSTRAINT "FK_tbl_opportunity_tbl_project_project_id" FOREIGN KEY ("project_id") REFERENCES "tbl_project" ("project_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_project_permission" (
    "project_permission_id" TEXT NOT NULL CONSTRAINT "PK_tbl_project_permission" PRIMARY KEY,
    "project_id" TEXT NOT NULL,
    "user_id" TEXT NOT NULL,
    "role" TEXT NULL,
    "is_owner" INTEGER NOT NULL,
    "date_created" TEXT NOT NULL,
    "created_by" TEXT NULL,
    CONSTRAINT "FK_tbl_project_permission_tbl_project_project_id" FOREIGN KEY ("project_id") REFERENCES "tbl_project" ("project_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_project_permission_tbl_user_user_id" FOREIGN KEY ("user_id") REFERENCES "tbl_user" ("user_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_project_setting" (
    "project_id" TEXT NOT NULL,
    "setting_key" TEXT NOT NULL,
    "setting_name" TEXT NULL,
    "setting_description" TEXT NULL,
    "setting_value" TEXT NULL,
    "setting_type" TEXT NULL,
    "category" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    CONSTRAINT "PK_tbl_project_setting" PRIMARY KEY ("project_id", "setting_key"),
    CONSTRAINT "FK_tbl_project_setting_tbl_project_project_id" FOREIGN KEY ("project_id") REFERENCES "tbl_project" ("project_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_report_package" (
    "package_id" TEXT NOT NULL CONSTRAINT "PK_tbl_report_package" PRIMARY KEY,
    "project_id" TEXT NOT NULL,
    "name" TEXT NULL,
    "description" TEXT NULL,
    "entry_point" TEXT NULL,
    "file_count" INTEGER NOT NULL,
    "size_bytes" INTEGER NOT NULL,
    "original_filename" TEXT NULL,
    "uploaded_by" TEXT NULL,
    "uploaded_at" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    CONSTRAINT "FK_tbl_report_package_tbl_project_project_id" FOREIGN KEY ("project_id") REFERENCES "tbl_project" ("project_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_supporting_file" (
    "supporting_file_id" TEXT NOT NULL CONSTRAINT "PK_tbl_supporting_file" PRIMARY KEY,
    "tenant_id" TEXT NOT NULL,
    "project_id" TEXT NOT NULL,
    "file_name" TEXT NULL,
    "content_type" TEXT NULL,
    "storage_path" TEXT NULL,
    "byte_size" INTEGER NOT NULL,
    "uploaded_by" TEXT NULL,
    "date_created" TEXT NOT NULL,
    CONSTRAINT "FK_tbl_supporting_file_tbl_project_project_id" FOREIGN KEY ("project_id") REFERENCES "tbl_project" ("project_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_action_entity" (
    "action_entity_id" TEXT NOT NULL CONSTRAINT "PK_tbl_action_entity" PRIMARY KEY,
    "action_id" TEXT NOT NULL,
    "entity_id" TEXT NOT NULL,
    "entity_type" TEXT NULL,
    "date_created" TEXT NOT NULL DEFAULT (CURRENT_TIMESTAMP),
    "created_by" TEXT NULL,
    CONSTRAINT "FK_tbl_action_entity_tbl_action_action_id" FOREIGN KEY ("action_id") REFERENCES "tbl_action" ("action_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_action_entity_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_action_step" (
    "action_step_id" TEXT NOT NULL CONSTRAINT "PK_tbl_action_step" PRIMARY KEY,
    "action_id" TEXT NOT NULL,
    "action_step_number" INTEGER NOT NULL,
    "description" TEXT NULL,
    "action_step_type" TEXT NULL,
    "action_step_settings" TEXT NULL,
    "date_created" TEXT NOT NULL DEFAULT (CURRENT_TIMESTAMP),
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    CONSTRAINT "FK_tbl_action_step_tbl_action_action_id" FOREIGN KEY ("action_id") REFERENCES "tbl_action" ("action_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_action_step_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id"),
    CONSTRAINT "FK_tbl_action_step_tbl_user_modified_by" FOREIGN KEY ("modified_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_action_trigger" (
    "action_trigger_id" TEXT NOT NULL CONSTRAINT "PK_tbl_action_trigger" PRIMARY KEY,
    "action_id" TEXT NOT NULL,
    "action_trigger_type" TEXT NULL,
    "start_date" TEXT NOT NULL,
    "settings" TEXT NULL,
    "frequency" TEXT NULL,
    "event_name" TEXT NULL,
    "next_run_time" TEXT NULL,
    "date_created" TEXT NOT NULL DEFAULT (CURRENT_TIMESTAMP),
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    CONSTRAINT "FK_tbl_action_trigger_tbl_action_action_id" FOREIGN KEY ("action_id") REFERENCES "tbl_action" ("action_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_action_trigger_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id"),
    CONSTRAINT "FK_tbl_action_trigger_tbl_user_modified_by" FOREIGN KEY ("modified_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_ai_investigation_input" (
    "input_id" TEXT NOT NULL CONSTRAINT "PK_tbl_ai_investigation_input" PRIMARY KEY,
    "ai_investigation_id" TEXT NOT NULL,
    "input_type" TEXT NULL,
    "supporting_file_id" TEXT NULL,
    "dataset_id" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "last_seen_hash" TEXT NULL,
    "last_synced_at" TEXT NULL,
    CONSTRAINT "FK_tbl_ai_investigation_input_tbl_ai_investigation_ai_investigation_id" FOREIGN KEY ("ai_investigation_id") REFERENCES "tbl_ai_investigation" ("ai_investigation_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_ai_report" (
    "ai_report_id" TEXT NOT NULL CONSTRAINT "PK_tbl_ai_report" PRIMARY KEY,
    "ai_investigation_id" TEXT NOT NULL,
    "name" TEXT NULL,
    "html_path" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "artifact_id" TEXT NULL,
    CONSTRAINT "FK_tbl_ai_report_tbl_agent_artifact_artifact_id" FOREIGN KEY ("artifact_id") REFERENCES "tbl_agent_artifact" ("artifact_id"),
    CONSTRAINT "FK_tbl_ai_report_tbl_ai_investigation_ai_investigation_id" FOREIGN KEY ("ai_investigation_id") REFERENCES "tbl_ai_investigation" ("ai_investigation_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_bpmn_ai_investigation_input" (
    "input_id" TEXT NOT NULL CONSTRAINT "PK_tbl_bpmn_ai_investigation_input" PRIMARY KEY,
    "bpmn_ai_investigation_id" TEXT NOT NULL,
    "input_type" TEXT NULL,
    "supporting_file_id" TEXT NULL,
    "bpmn_diagram_id" TEXT NULL,
    "date_created" TEXT NOT NULL,
    CONSTRAINT "FK_tbl_bpmn_ai_investigation_input_tbl_bpmn_ai_investigation_bpmn_ai_investigation_id" FOREIGN KEY ("bpmn_ai_investigation_id") REFERENCES "tbl_bpmn_ai_investigation" ("bpmn_ai_investigation_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_bpmn_ai_investigation_output" (
    "output_id" TEXT NOT NULL CONSTRAINT "PK_tbl_bpmn_ai_investigation_output" PRIMARY KEY,
    "bpmn_ai_investigation_id" TEXT NOT NULL,
    "bpmn_diagram_id" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    "source_artifact_id" TEXT NULL,
    CONSTRAINT "FK_tbl_bpmn_ai_investigation_output_tbl_bpmn_ai_investigation_bpmn_ai_investigation_id" FOREIGN KEY ("bpmn_ai_investigation_id") REFERENCES "tbl_bpmn_ai_investigation" ("bpmn_ai_investigation_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_bpmn_approval" (
    "bpmn_approval_id" TEXT NOT NULL CONSTRAINT "PK_tbl_bpmn_approval" PRIMARY KEY,
    "bpmn_diagram_id" TEXT NOT NULL,
    "revision_number" INTEGER NOT NULL,
    "status" TEXT NULL,
    "submitted_at" TEXT NOT NULL,
    "submitted_by_user_id" TEXT NULL,
    "decided_at" TEXT NULL,
    "decided_by_user_id" TEXT NULL,
    "comment" TEXT NULL,
    "responsible_user_id" TEXT NULL,
    "examiner_user_ids_json" TEXT NULL,
    "observer_user_ids_json" TEXT NULL,
    "note" TEXT NULL,
    "due_at" TEXT NULL,
    CONSTRAINT "FK_tbl_bpmn_approval_tbl_bpmn_diagram_bpmn_diagram_id" FOREIGN KEY ("bpmn_diagram_id") REFERENCES "tbl_bpmn_diagram" ("bpmn_diagram_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_bpmn_comment" (
    "bpmn_comment_id" TEXT NOT NULL CONSTRAINT "PK_tbl_bpmn_comment" PRIMARY KEY,
    "bpmn_diagram_id" TEXT NOT NULL,
    "parent_comment_id" TEXT NULL,
    "element_id" TEXT NULL,
    "author_user_id" TEXT NOT NULL,
    "body" TEXT NULL,
    "is_resolved" INTEGER NOT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    CONSTRAINT "FK_tbl_bpmn_comment_tbl_bpmn_diagram_bpmn_diagram_id" FOREIGN KEY ("bpmn_diagram_id") REFERENCES "tbl_bpmn_diagram" ("bpmn_diagram_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_bpmn_diagram_revision" (
    "bpmn_revision_id" TEXT NOT NULL CONSTRAINT "PK_tbl_bpmn_diagram_revision" PRIMARY KEY,
    "bpmn_diagram_id" TEXT NOT NULL,
    "revision_number" INTEGER NOT NULL,
    "bpmn_xml" TEXT NULL,
    "comment" TEXT NULL,
    "created_at" TEXT NOT NULL,
    "created_by_user_id" TEXT NULL,
    CONSTRAINT "FK_tbl_bpmn_diagram_revision_tbl_bpmn_diagram_bpmn_diagram_id" FOREIGN KEY ("bpmn_diagram_id") REFERENCES "tbl_bpmn_diagram" ("bpmn_diagram_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_dashboard_panel" (
    "dashboard_panel_id" TEXT NOT NULL CONSTRAINT "PK_tbl_dashboard_panel" PRIMARY KEY,
    "dashboard_panel_classname" TEXT NULL,
    "dashboard_id" TEXT NOT NULL,
    "title" TEXT NULL,
    "descrition" TEXT NULL,
    "block_id" TEXT NOT NULL,
    "special_settings" TEXT NULL,
    "size_x" INTEGER NOT NULL,
    "size_y" INTEGER NOT NULL,
    "row" INTEGER NOT NULL,
    "column" INTEGER NOT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    CONSTRAINT "FK_tbl_dashboard_panel_tbl_dashboard_dashboard_id" FOREIGN KEY ("dashboard_id") REFERENCES "tbl_dashboard" ("dashboard_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_dashboard_panel_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id"),
    CONSTRAINT "FK_tbl_dashboard_panel_tbl_user_modified_by" FOREIGN KEY ("modified_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_dataset_activity_info" (
    "dataset_id" TEXT NOT NULL,
    "activity_name" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "display_name" TEXT NULL,
    "is_derived" INTEGER NOT NULL,
    "color" TEXT NULL,
    "description" TEXT NULL,
    "conformance_issue_severity" INTEGER NULL,
    "conformance_source" INTEGER NULL,
    "conformance_notes" TEXT NULL,
    "estimated_cost" REAL NULL,
    "expected_order" INTEGER NULL,
    "esimated_time" INTEGER NULL,
    CONSTRAINT "PK_tbl_dataset_activity_info" PRIMARY KEY ("dataset_id", "activity_name"),
    CONSTRAINT "FK_tbl_dataset_activity_info_tbl_dataset_dataset_id" FOREIGN KEY ("dataset_id") REFERENCES "tbl_dataset" ("dataset_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_dataset_attribute_view" (
    "dataset_attribute_view_id" TEXT NOT NULL CONSTRAINT "PK_tbl_dataset_attribute_view" PRIMARY KEY,
    "dataset_id" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    "data_view_name" TEXT NULL,
    "description" TEXT NULL,
    "view_type" INTEGER NOT NULL,
    "view_settings" TEXT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    CONSTRAINT "FK_tbl_dataset_attribute_view_tbl_dataset_dataset_id" FOREIGN KEY ("dataset_id") REFERENCES "tbl_dataset" ("dataset_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_dataset_edge_info" (
    "dataset_id" TEXT NOT NULL,
    "activity_name1" TEXT NOT NULL,
    "activity_name2" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "color" TEXT NULL,
    "conformance_issue_severity" INTEGER NULL,
    "conformance_source" INTEGER NULL,
    "conformance_notes" TEXT NULL,
    "description" TEXT NULL,
    CONSTRAINT "PK_tbl_dataset_edge_info" PRIMARY KEY ("dataset_id", "activity_name1", "activity_name2"),
    CONSTRAINT "FK_tbl_dataset_edge_info_tbl_dataset_dataset_id" FOREIGN KEY ("dataset_id") REFERENCES "tbl_dataset" ("dataset_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_dataset_user_activity" (
    "dataset_user_activity_id" TEXT NOT NULL CONSTRAINT "PK_tbl_dataset_user_activity" PRIMARY KEY,
    "date_created" TEXT NOT NULL,
    "created_by" TEXT NULL,
    "project_id" TEXT NOT NULL,
    "dataset_id" TEXT NOT NULL,
    "case_id" TEXT NULL,
    "activity_name" TEXT NULL,
    "activity_time" TEXT NOT NULL,
    "resource" TEXT NULL,
    "event_attribute_json" TEXT NULL,
    CONSTRAINT "FK_tbl_dataset_user_activity_tbl_dataset_dataset_id" FOREIGN KEY ("dataset_id") REFERENCES "tbl_dataset" ("dataset_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_easy_valdetor" (
    "easy_valdetor_id" TEXT NOT NULL CONSTRAINT "PK_tbl_easy_valdetor" PRIMARY KEY,
    "dataset_id" TEXT NOT NULL,
    "project_id" TEXT NOT NULL,
    "configuration_json" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "created_by" TEXT NULL,
    "date_modified" TEXT NULL,
    "modified_by" TEXT NULL,
    CONSTRAINT "FK_tbl_easy_valdetor_tbl_dataset_dataset_id" FOREIGN KEY ("dataset_id") REFERENCES "tbl_dataset" ("dataset_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_easy_valdetor_tbl_project_project_id" FOREIGN KEY ("project_id") REFERENCES "tbl_project" ("project_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_gateway_job_update_dataset" (
    "job_id" TEXT NOT NULL,
    "dataset_id" TEXT NOT NULL,
    "environment" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "system_name" TEXT NULL,
    "transformer_filename" TEXT NULL,
    "desired_min_date" TEXT NULL,
    "transformer_database_filename" TEXT NULL,
    CONSTRAINT "PK_tbl_gateway_job_update_dataset" PRIMARY KEY ("job_id", "dataset_id"),
    CONSTRAINT "FK_tbl_gateway_job_update_dataset_tbl_dataset_dataset_id" FOREIGN KEY ("dataset_id") REFERENCES "tbl_dataset" ("dataset_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_gateway_job_update_dataset_tbl_gateway_job_job_id" FOREIGN KEY ("job_id") REFERENCES "tbl_gateway_job" ("job_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_investigation" (
    "investigation_id" TEXT NOT NULL CONSTRAINT "PK_tbl_investigation" PRIMARY KEY,
    "project_id" TEXT NOT NULL,
    "investigation_name" TEXT NULL,
    "investigation_description" TEXT NULL,
    "dataset_id" TEXT NOT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "investigation_order" TEXT NOT NULL,
    "is_used_for_operation_center" INTEGER NOT NULL,
    "investigation_folder_id" TEXT NULL,
    "copied_from_id" TEXT NULL,
    "is_base_knowledge" INTEGER NOT NULL,
    "insights_section_json" TEXT NULL,
    "insights_generated_date" TEXT NULL,
    CONSTRAINT "FK_tbl_investigation_tbl_dataset_dataset_id" FOREIGN KEY ("dataset_id") REFERENCES "tbl_dataset" ("dataset_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_investigation_tbl_project_project_id" FOREIGN KEY ("project_id") REFERENCES "tbl_project" ("project_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_investigation_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id"),
    CONSTRAINT "FK_tbl_investigation_tbl_user_modified_by" FOREIGN KEY ("modified_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_bpmn_approval_decision" (
    "bpmn_approval_decision_id" TEXT NOT NULL CONSTRAINT "PK_tbl_bpmn_approval_decision" PRIMARY KEY,
    "bpmn_approval_id" TEXT NOT NULL,
    "decider_user_id" TEXT NOT NULL,
    "decider_role" TEXT NULL,
    "decision" TEXT NULL,
    "comment" TEXT NULL,
    "decided_at" TEXT NOT NULL,
    CONSTRAINT "FK_tbl_bpmn_approval_decision_tbl_bpmn_approval_bpmn_approval_id" FOREIGN KEY ("bpmn_approval_id") REFERENCES "tbl_bpmn_approval" ("bpmn_approval_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_notebook" (
    "notebook_id" TEXT NOT NULL CONSTRAINT "PK_tbl_notebook" PRIMARY KEY,
    "investigation_id" TEXT NOT NULL,
    "name" TEXT NULL,
    "description" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "notebook_type" INTEGER NULL,
    "thumbnail_url" TEXT NULL,
    "notebook_order" TEXT NOT NULL,
    "last_execution_duration" REAL NOT NULL,
    "last_view_time" TEXT NOT NULL,
    "copied_from_id" TEXT NULL,
    CONSTRAINT "FK_tbl_notebook_tbl_investigation_investigation_id" FOREIGN KEY ("investigation_id") REFERENCES "tbl_investigation" ("investigation_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_notebook_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id"),
    CONSTRAINT "FK_tbl_notebook_tbl_user_modified_by" FOREIGN KEY ("modified_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_block" (
    "block_id" TEXT NOT NULL CONSTRAINT "PK_tbl_block" PRIMARY KEY,
    "notebook_id" TEXT NOT NULL,
    "parent_id" TEXT NOT NULL,
    "blocktype_id" INTEGER NOT NULL,
    "block_title" TEXT NULL,
    "block_description" TEXT NULL,
    "block_operator_name" TEXT NULL,
    "block_settings" TEXT NULL,
    "block_output" TEXT NULL,
    "date_created" TEXT NOT NULL,
    "date_modified" TEXT NULL,
    "created_by" TEXT NULL,
    "modified_by" TEXT NULL,
    "block_template_id" TEXT NULL,
    "display_settings" TEXT NULL,
    "auto_title" INTEGER NOT NULL,
    "disabled" INTEGER NOT NULL,
    "disabled_by" TEXT NULL,
    "disabled_reason" TEXT NULL,
    "importance_score" INTEGER NULL,
    "importance_score_default" INTEGER NULL,
    "email_group_id" TEXT NULL,
    "email_frequency" TEXT NULL,
    "email_settings" TEXT NULL,
    "copied_from_id" TEXT NULL,
    "generate_alarms" INTEGER NOT NULL,
    CONSTRAINT "FK_tbl_block_tbl_blocktype_blocktype_id" FOREIGN KEY ("blocktype_id") REFERENCES "tbl_blocktype" ("blocktype_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_block_tbl_notebook_notebook_id" FOREIGN KEY ("notebook_id") REFERENCES "tbl_notebook" ("notebook_id") ON DELETE CASCADE,
    CONSTRAINT "FK_tbl_block_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id"),
    CONSTRAINT "FK_tbl_block_tbl_user_modified_by" FOREIGN KEY ("modified_by") REFERENCES "tbl_user" ("user_id")
);


CREATE TABLE "tbl_notebook_execution" (
    "notebook_id" TEXT NOT NULL CONSTRAINT "PK_tbl_notebook_execution" PRIMARY KEY,
    "base_knowledge" TEXT NULL,
    "output_data" TEXT NULL,
    "date_updated" TEXT NOT NULL,
    "execution_duration_ms" INTEGER NULL,
    "base_knowledge_length" INTEGER NULL,
    "section_count" INTEGER NULL,
    "estimated_tokens" INTEGER NULL,
    "actual_tokens" INTEGER NULL,
    CONSTRAINT "FK_tbl_notebook_execution_tbl_notebook_notebook_id" FOREIGN KEY ("notebook_id") REFERENCES "tbl_notebook" ("notebook_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_copilot_assistant" (
    "copilot_assistant_id" TEXT NOT NULL CONSTRAINT "PK_tbl_copilot_assistant" PRIMARY KEY,
    "date_created" TEXT NOT NULL,
    "project_id" TEXT NULL,
    "is_global" INTEGER NOT NULL,
    "assistant_name" TEXT NULL,
    "system_message" TEXT NULL,
    "description" TEXT NULL,
    "model" TEXT NULL,
    "temperature" REAL NULL,
    "created_by" TEXT NULL,
    "date_modified" TEXT NULL,
    "valdetor_controlled" INTEGER NOT NULL,
    "assistant_typename" TEXT NULL,
    "parent_id" TEXT NULL,
    "llm_model_id" TEXT NULL,
    "context_type" TEXT NULL,
    CONSTRAINT "FK_tbl_copilot_assistant_tbl_copilot_assistant_parent_id" FOREIGN KEY ("parent_id") REFERENCES "tbl_copilot_assistant" ("copilot_assistant_id"),
    CONSTRAINT "FK_tbl_copilot_assistant_tbl_project_project_id" FOREIGN KEY ("project_id") REFERENCES "tbl_project" ("project_id"),
    CONSTRAINT "FK_tbl_copilot_assistant_tbl_llm_model_llm_model_id" FOREIGN KEY ("llm_model_id") REFERENCES "tbl_llm_model" ("llm_model_id")
);


CREATE TABLE "tbl_llm_model" (
    "llm_model_id" TEXT NOT NULL CONSTRAINT "PK_tbl_llm_model" PRIMARY KEY,
    "llm_provider_id" TEXT NOT NULL,
    "model_id" TEXT NULL,
    "display_name" TEXT NULL,
    "provider_model_name" TEXT NULL,
    "model_family" TEXT NULL,
    "default_temperature" REAL NULL,
    "is_active" INTEGER NOT NULL,
    "is_default" INTEGER NOT NULL,
    "is_agent_default" INTEGER NOT NULL,
    "date_created" TEXT NOT NULL,
    "created_by" TEXT NULL,
    "date_modified" TEXT NULL,
    "modified_by" TEXT NULL,
    "supports_temperature" INTEGER NOT NULL,
    "supports_top_p" INTEGER NOT NULL,
    "supports_frequency_penalty" INTEGER NOT NULL,
    "supports_presence_penalty" INTEGER NOT NULL,
    "supports_reasoning_effort" INTEGER NOT NULL,
    "supports_verbosity" INTEGER NOT NULL,
    "supports_system_messages" INTEGER NOT NULL,
    "supports_tool_calling" INTEGER NOT NULL,
    "supports_vision" INTEGER NOT NULL,
    "supports_streaming" INTEGER NOT NULL,
    "max_context_tokens" INTEGER NULL,
    "max_output_tokens" INTEGER NULL,
    "model_tier" TEXT NULL,
    CONSTRAINT "FK_tbl_llm_model_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id"),
    CONSTRAINT "FK_tbl_llm_model_tbl_user_modified_by" FOREIGN KEY ("modified_by") REFERENCES "tbl_user" ("user_id"),
    CONSTRAINT "FK_tbl_llm_model_tbl_llm_provider_llm_provider_id" FOREIGN KEY ("llm_provider_id") REFERENCES "tbl_llm_provider" ("llm_provider_id") ON DELETE CASCADE
);


CREATE TABLE "tbl_llm_provider" (
    "llm_provider_id" TEXT NOT NULL CONSTRAINT "PK_tbl_llm_provider" PRIMARY KEY,
    "tenant_id" TEXT NULL,
    "provider_name" TEXT NULL,
    "provider_type" TEXT NULL,
    "api_key" TEXT NULL,
    "base_url" TEXT NULL,
    "organization_id" TEXT NULL,
    "api_version" TEXT NULL,
    "is_active" INTEGER NOT NULL,
    "is_default" INTEGER NOT NULL,
    "date_created" TEXT NOT NULL,
    "created_by" TEXT NULL,
    "date_modified" TEXT NULL,
    "modified_by" TEXT NULL,
    "settings" TEXT NULL,
    "default_small_model_id" TEXT NULL,
    "default_large_model_id" TEXT NULL,
    "default_thinking_model_id" TEXT NULL,
    CONSTRAINT "FK_tbl_llm_provider_tbl_llm_model_default_large_model_id" FOREIGN KEY ("default_large_model_id") REFERENCES "tbl_llm_model" ("llm_model_id"),
    CONSTRAINT "FK_tbl_llm_provider_tbl_llm_model_default_small_model_id" FOREIGN KEY ("default_small_model_id") REFERENCES "tbl_llm_model" ("llm_model_id"),
    CONSTRAINT "FK_tbl_llm_provider_tbl_llm_model_default_thinking_model_id" FOREIGN KEY ("default_thinking_model_id") REFERENCES "tbl_llm_model" ("llm_model_id"),
    CONSTRAINT "FK_tbl_llm_provider_tbl_tenant_tenant_id" FOREIGN KEY ("tenant_id") REFERENCES "tbl_tenant" ("tenant_id"),
    CONSTRAINT "FK_tbl_llm_provider_tbl_user_created_by" FOREIGN KEY ("created_by") REFERENCES "tbl_user" ("user_id"),
    CONSTRAINT "FK_tbl_llm_provider_tbl_user_modified_by" FOREIGN KEY ("modified_by") REFERENCES "tbl_user" ("user_id")
);


CREATE INDEX "IX_AspNetRoleClaims_RoleId" ON "AspNetRoleClaims" ("RoleId");


CREATE INDEX "IX_AspNetUserClaims_UserId" ON "AspNetUserClaims" ("UserId");


CREATE INDEX "IX_AspNetUserLogins_UserId" ON "AspNetUserLogins" ("UserId");


CREATE INDEX "IX_AspNetUsers_AspNetRoleId" ON "AspNetUsers" ("AspNetRoleId");


CREATE INDEX "IX_tbl_action_created_by" ON "tbl_action" ("created_by");


CREATE INDEX "IX_tbl_action_modified_by" ON "tbl_action" ("modified_by");


CREATE INDEX "IX_tbl_action_project_id" ON "tbl_action" ("project_id");


CREATE INDEX "IX_tbl_action_entity_action_id" ON "tbl_action_entity" ("action_id");


CREATE INDEX "IX_tbl_action_entity_created_by" ON "tbl_action_entity" ("created_by");


CREATE INDEX "IX_tbl_action_step_action_id" ON "tbl_action_step" ("action_id");


CREATE INDEX "IX_tbl_action_step_created_by" ON "tbl_action_step" ("created_by");


CREATE INDEX "IX_tbl_action_step_modified_by" ON "tbl_action_step" ("modified_by");


CREATE INDEX "IX_tbl_action_trigger_action_id" ON "tbl_action_trigger" ("action_id");


CREATE INDEX "IX_tbl_action_trigger_created_by" ON "tbl_action_trigger" ("created_by");


CREATE INDEX "IX_tbl_action_trigger_modified_by" ON "tbl_action_trigger" ("modified_by");


CREATE INDEX "IX_tbl_ai_investigation_project_id" ON "tbl_ai_investigation" ("project_id");


CREATE INDEX "IX_tbl_ai_investigation_input_ai_investigation_id" ON "tbl_ai_investigation_input" ("ai_investigation_id");


CREATE INDEX "IX_tbl_ai_report_ai_investigation_id" ON "tbl_ai_report" ("ai_investigation_id");


CREATE UNIQUE INDEX "IX_tbl_ai_report_artifact_id" ON "tbl_ai_report" ("artifact_id");


CREATE INDEX "IX_tbl_app_created_by" ON "tbl_app" ("created_by");


CREATE INDEX "IX_tbl_app_modified_by" ON "tbl_app" ("modified_by");


CREATE INDEX "IX_tbl_app_tenant_id" ON "tbl_app" ("tenant_id");


CREATE INDEX "IX_tbl_app_item_app_id" ON "tbl_app_item" ("app_id");


CREATE INDEX "IX_tbl_app_item_category_app_id" ON "tbl_app_item_category" ("app_id");


CREATE INDEX "IX_tbl_app_permission_app_id" ON "tbl_app_permission" ("app_id");


CREATE INDEX "IX_tbl_app_permission_user_id" ON "tbl_app_permission" ("user_id");


CREATE INDEX "IX_tbl_block_blocktype_id" ON "tbl_block" ("blocktype_id");


CREATE INDEX "IX_tbl_block_created_by" ON "tbl_block" ("created_by");


CREATE INDEX "IX_tbl_block_modified_by" ON "tbl_block" ("modified_by");


CREATE INDEX "IX_tbl_block_notebook_id" ON "tbl_block" ("notebook_id");


CREATE INDEX "IX_tbl_block_template_blocktype_id" ON "tbl_block_template" ("blocktype_id");


CREATE INDEX "IX_tbl_block_template_created_by" ON "tbl_block_template" ("created_by");


CREATE INDEX "IX_tbl_block_template_modified_by" ON "tbl_block_template" ("modified_by");


CREATE INDEX "IX_tbl_bpmn_ai_investigation_project_id" ON "tbl_bpmn_ai_investigation" ("project_id");


CREATE INDEX "IX_tbl_bpmn_ai_investigation_input_bpmn_ai_investigation_id" ON "tbl_bpmn_ai_investigation_input" ("bpmn_ai_investigation_id");


CREATE INDEX "IX_tbl_bpmn_ai_investigation_output_bpmn_ai_investigation_id" ON "tbl_bpmn_ai_investigation_output" ("bpmn_ai_investigation_id");


CREATE INDEX "IX_tbl_bpmn_approval_bpmn_diagram_id" ON "tbl_bpmn_approval" ("bpmn_diagram_id");


CREATE INDEX "IX_tbl_bpmn_approval_decision_bpmn_approval_id" ON "tbl_bpmn_approval_decision" ("bpmn_approval_id");


CREATE INDEX "IX_tbl_bpmn_audit_event_tenant_id" ON "tbl_bpmn_audit_event" ("tenant_id");


CREATE INDEX "IX_tbl_bpmn_comment_bpmn_diagram_id" ON "tbl_bpmn_comment" ("bpmn_diagram_id");


CREATE INDEX "IX_tbl_bpmn_diagram_project_id" ON "tbl_bpmn_diagram" ("project_id");


CREATE INDEX "IX_tbl_bpmn_diagram_revision_bpmn_diagram_id" ON "tbl_bpmn_diagram_revision" ("bpmn_diagram_id");


CREATE INDEX "IX_tbl_central_agent_activity_event_session_id" ON "tbl_central_agent_activity_event" ("session_id");


CREATE INDEX "IX_tbl_central_agent_artifact_session_id" ON "tbl_central_agent_artifact" ("session_id");


CREATE INDEX "IX_tbl_central_agent_chat_message_session_id" ON "tbl_central_agent_chat_message" ("session_id");


CREATE INDEX "IX_tbl_central_agent_lifecycle_event_session_id" ON "tbl_central_agent_lifecycle_event" ("session_id");


CREATE INDEX "IX_tbl_central_email_notification_session_id" ON "tbl_central_email_notification" ("session_id");


CREATE INDEX "IX_tbl_copilot_assistant_llm_model_id" ON "tbl_copilot_assistant" ("llm_model_id");


CREATE INDEX "IX_tbl_copilot_assistant_parent_id" ON "tbl_copilot_assistant" ("parent_id");


CREATE INDEX "IX_tbl_copilot_assistant_project_id" ON "tbl_copilot_assistant" ("project_id");


CREATE INDEX "IX_tbl_copilot_notebook_run_project_id" ON "tbl_copilot_notebook_run" ("project_id");


CREATE INDEX "IX_tbl_dashboard_created_by" ON "tbl_dashboard" ("created_by");


CREATE INDEX "IX_tbl_dashboard_modified_by" ON "tbl_dashboard" ("modified_by");


CREATE INDEX "IX_tbl_dashboard_project_id" ON "tbl_dashboard" ("project_id");


CREATE INDEX "IX_tbl_dashboard_panel_created_by" ON "tbl_dashboard_panel" ("created_by");


CREATE INDEX "IX_tbl_dashboard_panel_dashboard_id" ON "tbl_dashboard_panel" ("dashboard_id");


CREATE INDEX "IX_tbl_dashboard_panel_modified_by" ON "tbl_dashboard_panel" ("modified_by");


CREATE INDEX "IX_tbl_dataset_created_by" ON "tbl_dataset" ("created_by");


CREATE INDEX "IX_tbl_dataset_modified_by" ON "tbl_dataset" ("modified_by");


CREATE INDEX "IX_tbl_dataset_project_id" ON "tbl_dataset" ("project_id");


CREATE INDEX "IX_tbl_dataset_attribute_view_dataset_id" ON "tbl_dataset_attribute_view" ("dataset_id");


CREATE INDEX "IX_tbl_dataset_history_created_by" ON "tbl_dataset_history" ("created_by");


CREATE INDEX "IX_tbl_dataset_pipeline_created_by" ON "tbl_dataset_pipeline" ("created_by");


CREATE INDEX "IX_tbl_dataset_pipeline_queue_created_by" ON "tbl_dataset_pipeline_queue" ("created_by");


CREATE INDEX "IX_tbl_dataset_selector_created_by" ON "tbl_dataset_selector" ("created_by");


CREATE INDEX "IX_tbl_dataset_user_activity_dataset_id" ON "tbl_dataset_user_activity" ("dataset_id");


CREATE UNIQUE INDEX "IX_tbl_easy_valdetor_dataset_id" ON "tbl_easy_valdetor" ("dataset_id");


CREATE INDEX "IX_tbl_easy_valdetor_project_id" ON "tbl_easy_valdetor" ("project_id");


CREATE INDEX "IX_tbl_enrichment_created_by" ON "tbl_enrichment" ("created_by");


CREATE INDEX "IX_tbl_enrichment_modified_by" ON "tbl_enrichment" ("modified_by");


CREATE INDEX "IX_tbl_enrichment_tenant_id" ON "tbl_enrichment" ("tenant_id");


CREATE INDEX "IX_tbl_enrichment_notebook_created_by" ON "tbl_enrichment_notebook" ("created_by");


CREATE INDEX "IX_tbl_enrichment_notebook_modified_by" ON "tbl_enrichment_notebook" ("modified_by");


CREATE INDEX "IX_tbl_gateway_job_datasource_id" ON "tbl_gateway_job" ("datasource_id");


CREATE INDEX "IX_tbl_gateway_job_action_job_id" ON "tbl_gateway_job_action" ("job_id");


CREATE INDEX "IX_tbl_gateway_job_execution_job_id" ON "tbl_gateway_job_execution" ("job_id");


CREATE INDEX "IX_tbl_gateway_job_group_datasource_id" ON "tbl_gateway_job_group" ("datasource_id");


CREATE INDEX "IX_tbl_gateway_job_update_dataset_dataset_id" ON "tbl_gateway_job_update_dataset" ("dataset_id");


CREATE INDEX "IX_tbl_group_user_user_id" ON "tbl_group_user" ("user_id");


CREATE INDEX "IX_tbl_insight_project_id" ON "tbl_insight" ("project_id");


CREATE INDEX "IX_tbl_investigation_created_by" ON "tbl_investigation" ("created_by");


CREATE INDEX "IX_tbl_investigation_dataset_id" ON "tbl_investigation" ("dataset_id");


CREATE INDEX "IX_tbl_investigation_modified_by" ON "tbl_investigation" ("modified_by");


CREATE INDEX "IX_tbl_investigation_project_id" ON "tbl_investigation" ("project_id");


CREATE INDEX "IX_tbl_llm_model_created_by" ON "tbl_llm_model" ("created_by");


CREATE INDEX "IX_tbl_llm_model_llm_provider_id" ON "tbl_llm_model" ("llm_provider_id");


CREATE INDEX "IX_tbl_llm_model_modified_by" ON "tbl_llm_model" ("modified_by");


CREATE INDEX "IX_tbl_llm_provider_created_by" ON "tbl_llm_provider" ("created_by");


CREATE INDEX "IX_tbl_llm_provider_default_large_model_id" ON "tbl_llm_provider" ("default_large_model_id");


CREATE INDEX "IX_tbl_llm_provider_default_small_model_id" ON "tbl_llm_provider" ("default_small_model_id");


CREATE INDEX "IX_tbl_llm_provider_default_thinking_model_id" ON "tbl_llm_provider" ("default_thinking_model_id");


CREATE INDEX "IX_tbl_llm_provider_modified_by" ON "tbl_llm_provider" ("modified_by");


CREATE INDEX "IX_tbl_llm_provider_tenant_id" ON "tbl_llm_provider" ("tenant_id");


CREATE INDEX "IX_tbl_notebook_created_by" ON "tbl_notebook" ("created_by");


CREATE INDEX "IX_tbl_notebook_investigation_id" ON "tbl_notebook" ("investigation_id");


CREATE INDEX "IX_tbl_notebook_modified_by" ON "tbl_notebook" ("modified_by");


CREATE INDEX "IX_tbl_notification_created_by" ON "tbl_notification" ("created_by");


CREATE INDEX "IX_tbl_opportunity_project_id" ON "tbl_opportunity" ("project_id");


CREATE INDEX "IX_tbl_package_item_package_id" ON "tbl_package_item" ("package_id");


CREATE INDEX "IX_pi_project_task_arn" ON "tbl_pi_project" ("task_arn") WHERE ([task_arn] IS NOT NULL);


CREATE INDEX "IX_pi_project_tenant_id" ON "tbl_pi_project" ("tenant_id");


CREATE UNIQUE INDEX "UX_pi_project_hostname" ON "tbl_pi_project" ("hostname");


CREATE UNIQUE INDEX "UX_pi_project_tenant_name" ON "tbl_pi_project" ("tenant_id", "name");


CREATE UNIQUE INDEX "UX_tbl_pi_project_project_id" ON "tbl_pi_project" ("project_id") WHERE ([project_id] IS NOT NULL);


CREATE INDEX "IX_tbl_project_created_by" ON "tbl_project" ("created_by");


CREATE INDEX "IX_tbl_project_modified_by" ON "tbl_project" ("modified_by");


CREATE INDEX "IX_tbl_project_tenant_id" ON "tbl_project" ("tenant_id");


CREATE INDEX "IX_tbl_project_permission_project_id" ON "tbl_project_permission" ("project_id");


CREATE INDEX "IX_tbl_project_permission_user_id" ON "tbl_project_permission" ("user_id");


CREATE INDEX "IX_tbl_report_package_project_id" ON "tbl_report_package" ("project_id");


CREATE INDEX "IX_tbl_saas_llm_license_change_license_id" ON "tbl_saas_llm_license_change" ("license_id");


CREATE INDEX "IX_tbl_saas_llm_license_entry_cost_event_id" ON "tbl_saas_llm_license_entry" ("cost_event_id");


CREATE INDEX "IX_tbl_saas_llm_license_entry_license_id" ON "tbl_saas_llm_license_entry" ("license_id");


CREATE INDEX "IX_tbl_saas_llm_license_model_llm_model_id" ON "tbl_saas_llm_license_model" ("llm_model_id");


CREATE INDEX "IX_tbl_saas_llm_model_llm_provider_id" ON "tbl_saas_llm_model" ("llm_provider_id");


CREATE INDEX "IX_tbl_saas_usage_account_change_tenant_id" ON "tbl_saas_usage_account_change" ("tenant_id");


CREATE INDEX "IX_tbl_saas_usage_entry_cost_event_id" ON "tbl_saas_usage_entry" ("cost_event_id");


CREATE INDEX "IX_tbl_saas_usage_entry_tenant_id" ON "tbl_saas_usage_entry" ("tenant_id");


CREATE INDEX "IX_tbl_saas_usage_entry_triggered_by_entry_id" ON "tbl_saas_usage_entry" ("triggered_by_entry_id");


CREATE INDEX "IX_tbl_saas_usage_notification_tenant_id" ON "tbl_saas_usage_notification" ("tenant_id");


CREATE UNIQUE INDEX "IX_tbl_saas_usage_tenant_home_tenant_id" ON "tbl_saas_usage_tenant" ("home_tenant_id");


CREATE INDEX "IX_tbl_supporting_file_project_id" ON "tbl_supporting_file" ("project_id");


CREATE INDEX "IX_tbl_tenant_user_setting_user_id" ON "tbl_tenant_user_setting" ("user_id");


CREATE INDEX "IX_tbl_tiny_url_user_user_id" ON "tbl_tiny_url_user" ("user_id");


CREATE INDEX "IX_tbl_user_home_tenant_id" ON "tbl_user" ("home_tenant_id");


CREATE INDEX "IX_tbl_user_role_id" ON "tbl_user" ("role_id");


CREATE INDEX "IX_tbl_user_external_auth_tenant_id" ON "tbl_user_external_auth" ("tenant_id");


CREATE INDEX "IX_tbl_user_external_auth_user_id" ON "tbl_user_external_auth" ("user_id");


CREATE INDEX "IX_tbl_user_tenant_tenant_id" ON "tbl_user_tenant" ("tenant_id");


