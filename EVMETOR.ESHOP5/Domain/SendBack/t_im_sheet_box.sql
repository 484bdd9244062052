-- Boxes of a sheet that BoxService.CreateSheetBox records (one row per box; box holds the box's content as sent).
CREATE TABLE t_im_sheet_box (
    sheet_no   varchar(20)   NOT NULL,
    box_id     int           NOT NULL,
    box        nvarchar(max) NULL,
    oper_id    varchar(20)   NULL,
    branch_no  varchar(20)   NULL,
    oper_date  datetime      NULL,
    PRIMARY KEY (sheet_no, box_id)
);
