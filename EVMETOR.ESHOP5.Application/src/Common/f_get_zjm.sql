-- 拼音助记码：select top 1 dbo.f_get_zjm(@text) 取一段文字的拼音首字母（GetChineseCap、GetZJM，手机端的自编码、拼音简称）。
-- GB2312 一级汉字按拼音排序，落在哪个区段就取该区段的声母；其他字符原样保留。
if object_id('dbo.f_get_zjm') is not null drop function dbo.f_get_zjm
go
create function dbo.f_get_zjm (@text nvarchar(4000))
returns nvarchar(4000)
as
begin
    declare @result nvarchar(4000) = N'', @i int = 1, @c nchar(1), @code int
    while @i <= len(@text)
    begin
        set @c = substring(@text, @i, 1)
        set @code = cast(cast(cast(@c collate Chinese_PRC_CI_AS as varchar(2)) as varbinary(2)) as int)
        set @result = @result + isnull((select top 1 letter from (values
            (N'A', 45217), (N'B', 45253), (N'C', 45761), (N'D', 46318), (N'E', 46826), (N'F', 47010), (N'G', 47297), (N'H', 47614),
            (N'J', 48119), (N'K', 49062), (N'L', 49324), (N'M', 49896), (N'N', 50371), (N'O', 50614), (N'P', 50622), (N'Q', 50906),
            (N'R', 51387), (N'S', 51446), (N'T', 52218), (N'W', 52698), (N'X', 52980), (N'Y', 53689), (N'Z', 54481)) as r(letter, start)
            where @code between 45217 and 55289 and start <= @code order by start desc), @c)
        set @i = @i + 1
    end
    return @result
end
go
