-- 单据编号流水表：SheetNoService 按 单据类型 + 门店 + 日期 取下一个流水号
if object_id('t_sys_sheet_no_flow') is null
create table t_sys_sheet_no_flow (
    sheet_id  varchar(2)  not null,
    branch_no varchar(4)  not null,
    oper_day  char(6)     not null,
    flow_no   int         not null,
    constraint pk_t_sys_sheet_no_flow primary key (sheet_id, branch_no, oper_day)
)
