-- Tables of MelraDex.Core. Times are local timestamps; enums are stored as their numbers.
CREATE TABLE sites (
    id serial PRIMARY KEY,
    name text NOT NULL,
    api_alias text NOT NULL UNIQUE
);

CREATE TABLE site_access (
    id serial PRIMARY KEY,
    token text NOT NULL,
    access_type int NOT NULL,
    enabled boolean NOT NULL DEFAULT true
);

CREATE TABLE countries (
    iso_code char(2) PRIMARY KEY,
    flag1 boolean NOT NULL DEFAULT false,
    flag2 boolean NOT NULL DEFAULT false,
    flag3 boolean NOT NULL DEFAULT false,
    flag4 boolean NOT NULL DEFAULT false
);

CREATE TABLE vendors (
    id serial PRIMARY KEY,
    site_id int NOT NULL REFERENCES sites,
    name text NOT NULL,
    internal_name text
);

CREATE TABLE vendor_parameters (
    id serial PRIMARY KEY,
    vendor_id int NOT NULL REFERENCES vendors,
    parameter_type int NOT NULL,
    parameter_value text,
    enabled boolean NOT NULL DEFAULT true,
    modified timestamp NOT NULL DEFAULT LOCALTIMESTAMP
);

CREATE TABLE rapid_jobs (
    id serial PRIMARY KEY,
    site_id int NOT NULL REFERENCES sites,
    vendor_id int NOT NULL REFERENCES vendors,
    status int NOT NULL,
    state int NOT NULL,
    data_file_name text,
    emails text,
    job_order int NOT NULL,
    rule_file text,
    enabled boolean NOT NULL DEFAULT true,
    is_error boolean NOT NULL DEFAULT false,
    error_message text,
    is_warning boolean NOT NULL DEFAULT false,
    warning_message text,
    created timestamp NOT NULL DEFAULT LOCALTIMESTAMP,
    modified timestamp NOT NULL DEFAULT LOCALTIMESTAMP
);

-- The counts are written by the outside worker that runs the tasks.
CREATE TABLE rapid_tasks (
    id serial PRIMARY KEY,
    rapid_job_id int NOT NULL REFERENCES rapid_jobs,
    task_type int NOT NULL,
    status int NOT NULL,
    enabled boolean NOT NULL DEFAULT true,
    start_time timestamp,
    end_time timestamp,
    is_error boolean NOT NULL DEFAULT false,
    error_message text,
    report_path text,
    inserted_records int NOT NULL DEFAULT 0,
    updated_records int NOT NULL DEFAULT 0,
    deleted_records int NOT NULL DEFAULT 0,
    error_records int NOT NULL DEFAULT 0,
    unchanged_product_count int NOT NULL DEFAULT 0,
    re_enabled_product_count int NOT NULL DEFAULT 0,
    ignored_in_rapid_product_count int NOT NULL DEFAULT 0,
    ignored_search_option_product_count int NOT NULL DEFAULT 0
);
