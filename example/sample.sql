-- Sample data for the example: one template and a bill form with two bills. Run with psql from
-- the repository's root (it reads example/template.xlsx).
\set template `base64 -w0 example/template.xlsx`
DELETE FROM T_BOS_EXCELTEMPLATE WHERE FID = 'SAMPLE_TPL';
INSERT INTO T_BOS_EXCELTEMPLATE (FID, FFORMID, FNAME, FDATA)
VALUES ('SAMPLE_TPL', 'SAL_SaleOrder', 'SaleOrder', decode(:'template', 'base64'));

DROP TABLE IF EXISTS SAL_SaleOrder;
CREATE TABLE SAL_SaleOrder (FID varchar(36) PRIMARY KEY, FBillNo varchar(50), FCustomer varchar(100), FAmount numeric(18, 2));
INSERT INTO SAL_SaleOrder VALUES ('1001', 'SO-1001', 'Northwind', 1250.00), ('1002', 'SO-1002', 'Contoso', 980.50);
