SELECT * FROM {0}Company WHERE ID = @companyID
