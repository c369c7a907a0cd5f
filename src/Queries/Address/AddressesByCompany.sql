SELECT * FROM {0}Address WHERE CompanyID = @companyID
