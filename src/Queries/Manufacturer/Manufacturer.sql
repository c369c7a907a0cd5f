SELECT CONCAT('/Manufacturer/{0}/', ID) AS Path, CONCAT('/Series/{0}?manufacturerID=', ID) AS Series, Name, URL
FROM {1}Manufacturer
WHERE ID = @manufacturerID
