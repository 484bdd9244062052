-- Tables of the user print templates, print columns and print papers that BaseAppService reads and writes
-- (LoadPrintTemplates, SavePrintTemplate, LoadPrintGridColumns, LoadOldSettingCols, LoadPrintPapers ...).
-- t_sys_print_column: oper_id '' holds a template's columns (temp_no -1: a report page's columns);
-- rows with an operator and temp_no -2 are the per-menu, per-operator print settings.

CREATE TABLE t_sys_print_template (
    temp_no     decimal(16, 0) NOT NULL PRIMARY KEY,
    page_id     varchar(100)   NOT NULL,
    temp_name   nvarchar(100)  NULL,
    paper_id    varchar(40)    NULL,
    content     nvarchar(max)  NULL,
    is_default  bit            NOT NULL DEFAULT 0,
    oper_id     varchar(20)    NULL,
    oper_date   datetime       NULL
);

CREATE TABLE t_sys_print_column (
    page_id     varchar(100)   NOT NULL,
    temp_no     decimal(16, 0) NOT NULL,
    oper_id     varchar(20)    NOT NULL DEFAULT '',
    field       varchar(100)   NOT NULL,
    title       nvarchar(100)  NULL,
    width       int            NULL,
    hidden      bit            NOT NULL DEFAULT 0,
    order_index int            NULL,
    align       varchar(10)    NULL,
    halign      varchar(10)    NULL,
    formatter   varchar(40)    NULL,
    PRIMARY KEY (page_id, temp_no, oper_id, field)
);

CREATE TABLE t_sys_print_paper (
    id          varchar(40)    NOT NULL PRIMARY KEY,
    name        nvarchar(100)  NOT NULL,
    width       decimal(10, 2) NOT NULL,
    height      decimal(10, 2) NOT NULL,
    oper_id     varchar(20)    NULL
);
