-- SmartBusinessProvider (003) の PostgreSQL スキーマ
-- 空のデータベースに psql -v ON_ERROR_STOP=1 -f schema.sql で適用する。
-- 削除処理 (業務・レコード・ユーザー・項目・帳票) は ON DELETE CASCADE で子の行を消す。
-- EF が同じ SaveChanges で自分で消す行 (項目の表示項目・不備通知) には外部キーを付けない。
-- 蓄積帳票最大数 (m_environment の threshold) はここでは登録しない。

CREATE EXTENSION IF NOT EXISTS dblink;

-- マスタ
CREATE TABLE m_user (
    user_id            varchar PRIMARY KEY,
    user_name          varchar,
    role               integer NOT NULL DEFAULT 0,
    password           varchar,
    create_date        timestamp NOT NULL DEFAULT now()
);

CREATE TABLE m_environment (
    key                varchar PRIMARY KEY,
    value              varchar
);

CREATE TABLE m_business (
    business_id        serial PRIMARY KEY,
    business_name      varchar,
    business_status    integer NOT NULL DEFAULT 0
);

CREATE TABLE m_form (
    form_id            serial PRIMARY KEY,
    business_id        integer NOT NULL REFERENCES m_business ON DELETE CASCADE,
    form_name          varchar,
    form_short_name    varchar,
    scan_division      integer NOT NULL DEFAULT 0
);

CREATE TABLE m_element (
    element_id         serial PRIMARY KEY,
    business_id        integer NOT NULL REFERENCES m_business ON DELETE CASCADE,
    element_name       varchar,
    element_type       integer NOT NULL DEFAULT 0,
    min_count          integer NOT NULL DEFAULT 0,
    max_count          integer NOT NULL DEFAULT 0,
    element_order      integer NOT NULL,
    proofing_type      integer NOT NULL DEFAULT 0,
    element_region     integer NOT NULL DEFAULT 0,
    form_id            integer
);

CREATE TABLE m_sub_element (
    sub_element_id     serial PRIMARY KEY,
    element_id         integer NOT NULL REFERENCES m_element ON DELETE CASCADE,
    sub_element_name   varchar,
    sub_element_order  integer NOT NULL DEFAULT 1
);

CREATE TABLE m_conversion (
    conversion_id      serial PRIMARY KEY,
    element_id         integer NOT NULL REFERENCES m_element ON DELETE CASCADE
);

CREATE TABLE m_display_item_type (
    display_item_type  integer PRIMARY KEY,
    display_item_name  varchar
);

-- 表示項目の種類 (DisplayItemTypeEntity.ActionType_*)
INSERT INTO m_display_item_type (display_item_type, display_item_name) VALUES
    (1, '項目'), (2, '新規作成'), (3, '最終更新'), (4, 'CSV出力'), (5, '差込印刷'), (6, 'スキャン'), (7, '確認');

CREATE TABLE m_display_item (
    display_item_id    serial PRIMARY KEY,
    business_id        integer NOT NULL REFERENCES m_business ON DELETE CASCADE,
    display_item_type  integer NOT NULL REFERENCES m_display_item_type,
    element_id         integer,
    form_id            integer REFERENCES m_form ON DELETE CASCADE,
    select_order       integer NOT NULL DEFAULT 0,
    display_order      integer NOT NULL DEFAULT 0,
    display_name       varchar
);

-- 原紙とページ (画像はラージオブジェクトの OID)
CREATE TABLE m_original_form (
    form_original_id   serial PRIMARY KEY,
    form_id            integer NOT NULL REFERENCES m_form ON DELETE CASCADE,
    form_type          integer NOT NULL DEFAULT 0,
    resolution         integer NOT NULL DEFAULT 0,
    page_count         integer NOT NULL DEFAULT 0,
    original_image     oid
);

CREATE TABLE m_form_page (
    form_page_id       serial PRIMARY KEY,
    form_original_id   integer NOT NULL REFERENCES m_original_form ON DELETE CASCADE,
    page_number        integer NOT NULL,
    page_image         oid
);

CREATE TABLE m_link (
    link_id            serial PRIMARY KEY,
    element_id         integer NOT NULL REFERENCES m_element ON DELETE CASCADE,
    form_page_id       integer NOT NULL REFERENCES m_form_page ON DELETE CASCADE,
    link_name          varchar,
    link_type          integer NOT NULL DEFAULT 0,
    position_x         integer NOT NULL DEFAULT 0,
    position_y         integer NOT NULL DEFAULT 0,
    width              integer NOT NULL DEFAULT 0,
    height             integer NOT NULL DEFAULT 0
);

CREATE TABLE m_sub_link (
    link_id            integer NOT NULL REFERENCES m_link ON DELETE CASCADE,
    sub_element_id     integer NOT NULL REFERENCES m_sub_element ON DELETE CASCADE,
    sub_link_order     integer NOT NULL DEFAULT 1,
    sub_link_name      varchar,
    position_x         integer NOT NULL DEFAULT 0,
    position_y         integer NOT NULL DEFAULT 0,
    width              integer NOT NULL DEFAULT 0,
    height             integer NOT NULL DEFAULT 0,
    PRIMARY KEY (link_id, sub_element_id)
);

CREATE TABLE m_insert_link (
    insert_link_id     serial PRIMARY KEY,
    link_id            integer NOT NULL REFERENCES m_link ON DELETE CASCADE
);

-- 出力設定
CREATE TABLE m_output_setting (
    output_id          serial PRIMARY KEY,
    business_id        integer NOT NULL REFERENCES m_business ON DELETE CASCADE,
    output_confirming  integer NOT NULL DEFAULT 0,
    output_record_delete integer NOT NULL DEFAULT 0,
    output_setting_id  integer NOT NULL DEFAULT 0,
    setting_name       varchar,
    setting_value      varchar,
    ext                varchar
);

CREATE TABLE m_output_files_setting (
    output_files_id    serial PRIMARY KEY,
    output_id          integer NOT NULL REFERENCES m_output_setting ON DELETE CASCADE,
    business_id        integer NOT NULL REFERENCES m_business ON DELETE CASCADE,
    output_files_name  varchar,
    output_files_ext   varchar,
    output_files_path  varchar,
    output_files_format integer NOT NULL DEFAULT 0,
    output_files_encoding varchar,
    output_files_escape integer NOT NULL DEFAULT 0,
    output_files_customformat varchar,
    output_files_mode  integer NOT NULL DEFAULT 0,
    output_order       integer NOT NULL DEFAULT 1
);

-- トランザクション
CREATE TABLE t_business_authority (
    business_id        integer NOT NULL REFERENCES m_business ON DELETE CASCADE,
    user_id            varchar NOT NULL REFERENCES m_user ON DELETE CASCADE,
    authority          integer NOT NULL DEFAULT 0,
    authorization_date timestamp NOT NULL DEFAULT now(),
    PRIMARY KEY (business_id, user_id)
);

CREATE TABLE t_business_record (
    business_record_id serial PRIMARY KEY,
    business_id        integer NOT NULL REFERENCES m_business ON DELETE CASCADE,
    business_record_uid varchar,
    business_record_name varchar,
    business_record_status integer NOT NULL DEFAULT 0,
    confirm_date       timestamp,
    business_record_pdf varchar,
    update_date        timestamp
);

CREATE TABLE t_element_data (
    element_data_id    serial PRIMARY KEY,
    business_id        integer NOT NULL REFERENCES m_business ON DELETE CASCADE,
    business_record_id integer NOT NULL REFERENCES t_business_record ON DELETE CASCADE,
    element_id         integer NOT NULL REFERENCES m_element ON DELETE CASCADE,
    sub_element_id     integer NOT NULL REFERENCES m_sub_element ON DELETE CASCADE,
    element_data       varchar,
    select_status      integer NOT NULL DEFAULT 0,
    confirm_correct_status integer NOT NULL DEFAULT 0,
    defect_status      integer NOT NULL DEFAULT 0
);

CREATE TABLE t_element_image (
    element_image_id   serial PRIMARY KEY,
    sub_element_id     integer NOT NULL REFERENCES m_sub_element ON DELETE CASCADE,
    element_image      oid NOT NULL
);

CREATE TABLE t_business_action_log (
    action_log_id      serial PRIMARY KEY,
    business_id        integer NOT NULL REFERENCES m_business ON DELETE CASCADE,
    business_record_id integer NOT NULL REFERENCES t_business_record ON DELETE CASCADE,
    display_item_id    integer NOT NULL REFERENCES m_display_item ON DELETE CASCADE,
    action_date        varchar,
    update_user_id     varchar
);

CREATE TABLE t_defect_notice (
    defect_notice_id   serial PRIMARY KEY,
    business_id        integer NOT NULL REFERENCES m_business ON DELETE CASCADE,
    element_id         integer NOT NULL
);

CREATE TABLE t_print_setting (
    print_setting_id   serial PRIMARY KEY,
    form_id            integer NOT NULL REFERENCES m_form ON DELETE CASCADE
);

CREATE TABLE t_unknown_form (
    unknown_form_id    serial PRIMARY KEY,
    form_id            integer NOT NULL REFERENCES m_form ON DELETE CASCADE
);

-- 帳票確認 (業務一覧・帳票一覧が dblink で読む)
CREATE TABLE business_record_confirm (
    business_id        integer NOT NULL,
    record_id          integer NOT NULL
);

-- dblink の接続先 zentenia_confirm (SmartBusinessMainteConst.DB_CONNECTION_CONFIRM)。
-- 既定はこのデータベース自身。別のデータベースなら ALTER SERVER で dbname/host を変え、
-- スーパーユーザー以外で接続するときは USER MAPPING に user/password を設定する。
DO $$
BEGIN
    EXECUTE format('CREATE SERVER zentenia_confirm FOREIGN DATA WRAPPER dblink_fdw OPTIONS (dbname %L)', current_database());
END
$$;
CREATE USER MAPPING FOR PUBLIC SERVER zentenia_confirm;
